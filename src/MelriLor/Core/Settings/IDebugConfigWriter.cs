using System;

namespace MelriLor.Core.Settings
{
	/// <summary>
	/// A class that can write the settings data from a <see cref="MelriLor.Core.Settings.DebugConfig"/> object.
	/// </summary>
	public interface IDebugConfigWriter : IDisposable
	{
		/// <summary>
		/// One overload for each DebugConfig level: screen, group and single value.
		/// </summary>
		void Save(DebugConfig.Screen screen);
		void Save(DebugConfig.Group group);
		void Save(DebugConfig.Value value);
	}
}
