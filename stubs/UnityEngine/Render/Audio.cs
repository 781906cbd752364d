// Stand-in for UnityEngine.AudioSource (Unity engine): keeps its settings, plays nothing.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		public float pitch { get; set; } = 1f;
	}
}
