using UnityEngine;
using System.Collections.Generic;
using Definitions;

/// <summary>
/// A dynamically loaded manifest of localisation data.
/// </summary>
public class LocalizationDynamicManifest : ScriptableObject
{
	/// <summary>
	/// Links a named string table to its data. The name is what lookups search for.
	/// </summary>
	[System.Serializable]
	public class StringTableMapping
	{
		/// <summary>
		/// The name of the localization asset, as we lookup through the localization resources.
		/// </summary>
		public string Name;

		/// <summary>
		/// The string data set.
		/// </summary>
		public StringTableData Data;
	}

	public List<StringTableMapping> StringTables = new List<StringTableMapping>();

	/// <summary>
	/// Sorting order. Overrides should have a higher sorting order to take precedence. Inheritance e.g. how the base overrides. 
	/// </summary>
	public int SortingOrder = 1;

	/// <summary>
	/// Returns the first table whose name matches exactly, or null if there is none.
	/// </summary>
	public StringTableData GetStringTable(string name)
	{
		StringTableMapping data = StringTables.Find(st => st.Name == name);
		return data != null ? data.Data : null;
	}
}
