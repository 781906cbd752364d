namespace MelriLor.Core
{
	/// <summary>
	/// The scene singleton under its MelriLor.Core name; the global SceneSingleton holds the logic.
	/// </summary>
	public class SceneSingleton<T> : global::SceneSingleton<T> where T : UnityEngine.MonoBehaviour
	{
	}
}
