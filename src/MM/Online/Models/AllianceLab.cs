/*
 * Reads the lab's per-colour key counts out of a server data tree.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	/// <summary>
	/// The keys of each faction colour held in the alliance lab.
	/// </summary>
	public class AllianceLab
	{
		public long FactionKeysRed;
		public long FactionKeysGreen;
		public long FactionKeysBlue;
		public long FactionKeysDark;
		public long FactionKeysLight;

		public static AllianceLab CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			var lab = new AllianceLab();
			// Return values are ignored, so a tree missing some colours still yields a lab; the
			// keys dark and light fill FactionKeysDark and FactionKeysLight.
			Helpers.TryGetTypedValue(dataTree, "red", out lab.FactionKeysRed);
			Helpers.TryGetTypedValue(dataTree, "green", out lab.FactionKeysGreen);
			Helpers.TryGetTypedValue(dataTree, "blue", out lab.FactionKeysBlue);
			Helpers.TryGetTypedValue(dataTree, "dark", out lab.FactionKeysDark);
			Helpers.TryGetTypedValue(dataTree, "light", out lab.FactionKeysLight);
			return lab;
		}
	}
}
