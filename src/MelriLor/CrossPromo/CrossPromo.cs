using MelriLor.Core;

namespace MelriLor.CrossPromo
{
	/// <summary>
	/// Promotion of the maker's other games. This build has no promotions, so none is ever ready or shown.
	/// </summary>
	public class CrossPromo : Singleton<CrossPromo>
	{
		public void CheckForPromo()
		{
		}

		public bool Ready()
		{
			return false;
		}

		public void Stop()
		{
		}

		public void Pause()
		{
		}

		public void Resume()
		{
		}
	}
}
