using System;

namespace MelriLor.Core.Settings
{
	/// <summary>
	/// A class that can load and set the settings data stored in a <see cref="MelriLor.Core.Settings.DebugConfig"/> object.
	/// </summary>
	public interface IDebugConfigReader : IDisposable
	{
		/// <summary>
		/// Loads a single <see cref="MelriLor.Core.Settings.DebugConfig.Value"/>.
		/// </summary>
		/// <param name="value">The Value object to load.</param>
		/// <returns>An object of the correct Value type, for example int</returns>
		object Load(DebugConfig.Value value);
	}
}
