/*
 * Maps language names to string table resources. GetStringTable returns the first table whose name
 * matches exactly, or null, and LocalizationSet also reads these names as its supported languages.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalizationManifest : ScriptableObject
{
	[System.Serializable]
	public class StringTableMapping
	{
		public string Name;
		public StringTableDataResource Data;
	}

	public List<StringTableMapping> StringTables = new List<StringTableMapping>();

	public StringTableDataResource GetStringTable(string name)
	{
		var table = StringTables.Find(st => st.Name == name);
		return (table != null) ? table.Data : null;
	}
}
