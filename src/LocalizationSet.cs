/*
 * Loads one language's strings from a single manifest into a key-to-entry dictionary and answers
 * lookups from it. The constructor used decides the source: either a LocalizationManifest of
 * resources that must be retained before they are read, or a dynamic manifest that is read
 * directly. Most members branch on whether m_mainManifest is null. The blocking Load refuses the
 * first kind, so that kind must go through the coroutine Load, and lookups fail until some Load
 * has succeeded.
 */
using System.Collections;
using System.Collections.Generic;

using MelriLor.Core;

public class LocalizationSet
{
	private LocalizationManifest m_mainManifest;
	public LocalizationDynamicManifest Manifest { get; private set; }

	private Dictionary<string, StringTableEntry> m_stringTable;

	public LocalizationSet(LocalizationManifest localizationManifest)
	{
		m_mainManifest = localizationManifest;
	}

	public LocalizationSet(LocalizationDynamicManifest localizationManifest)
	{
		Manifest = localizationManifest;
	}

	public bool StringsLoaded
	{
		get { return m_stringTable != null; }
	}

	/// <summary>
	/// The resource manifest always sorts at 0, while a dynamic manifest supplies its own order.
	/// </summary>
	public int SortingOrder
	{
		get
		{
			if (m_mainManifest != null)
			{
				return 0;
			}
			return Manifest.SortingOrder;
		}
	}

	/// <summary>
	/// Adds this manifest's table names to the caller's list and skips names already present, so
	/// several sets can be merged into one list without duplicates.
	/// </summary>
	public void GetSupportedLanguages(List<string> languages)
	{
		if (m_mainManifest != null)
		{
			var stringTablesCount = m_mainManifest.StringTables.Count;
			for (var i = 0; i < stringTablesCount; ++i)
			{
				var lang = m_mainManifest.StringTables[i].Name;
				if (languages.Contains(lang)) continue;
				languages.Add(lang);
			}
		}
		else
		{
			var stringTablesCount = Manifest.StringTables.Count;
			for (var i = 0; i < stringTablesCount; ++i)
			{
				var lang = Manifest.StringTables[i].Name;
				if (languages.Contains(lang)) continue;
				languages.Add(lang);
			}
		}
	}

	public bool Load
	(
		string resourcePath
	)
	{
		if (m_mainManifest != null)
		{
			Log.Warning("Cannot load streaming resource with blocking call : {0} for {1}", resourcePath, m_mainManifest.name);
			return false;
		}

		Definitions.StringTableData stringTableData = null;
		{
			stringTableData = Manifest.GetStringTable(resourcePath);
		}

		// A failed lookup returns before the dictionary is touched, so strings from an earlier
		// language stay loaded.
		if (stringTableData == null)
		{
			Log.Warning("Unable to load language resource : {0} for {1}", resourcePath, (m_mainManifest == null) ? Manifest.name : m_mainManifest.name);
			return false;
		}

		// The dictionary is reused across languages, and Clear drops the previous language before
		// the new entries are added.
		if (m_stringTable == null)
		{
			m_stringTable = new Dictionary<string, StringTableEntry>(stringTableData.Strings.Count);
		}
		else
		{
			m_stringTable.Clear();
		}

		for (var i = 0; i < stringTableData.Strings.Count; ++i)
		{
			var entry = new StringTableEntry(stringTableData.Strings[i]);
			// Dictionary.Add throws on a repeated key, so a table with two entries sharing a Key
			// stops loading partway through.
			m_stringTable.Add(entry.Key, entry);
		}

		return true;
	}

	public IEnumerator Load
	(
		string resourcePath,
		Localization.LocLoadResult successful
	)
	{
		StringTableDataResource stringTableDataResource = null;
		Definitions.StringTableData stringTableData = null;
		if (m_mainManifest != null)
		{
			stringTableDataResource = m_mainManifest.GetStringTable(resourcePath);
			// Waits for the resource to be retained before reading it; a name missing from the
			// manifest gives null here and is left for the null check below.
			if (stringTableDataResource != null)
			{
				yield return stringTableDataResource.Retain();
				stringTableData = stringTableDataResource;
			}
		}
		else
		{
			stringTableData = Manifest.GetStringTable(resourcePath);
		}

		if (stringTableData == null)
		{
			Log.Warning("Unable to load language resource : {0} for {1}", resourcePath, (m_mainManifest == null) ? Manifest.name : m_mainManifest.name);
			successful.Successful = false;
			yield break;
		}

		if (m_stringTable == null)
		{
			m_stringTable = new Dictionary<string, StringTableEntry>(stringTableData.Strings.Count);
		}
		else
		{
			m_stringTable.Clear();
		}

		for (var i = 0; i < stringTableData.Strings.Count; ++i)
		{
			var entry = new StringTableEntry(stringTableData.Strings[i]);
			m_stringTable.Add(entry.Key, entry);
		}

		// This Release pairs with the Retain above and runs once the entries have been copied out
		// of the resource.
		if (stringTableDataResource != null)
		{
			stringTableDataResource.Release();
		}

		successful.Successful = true;
	}

	public bool TryTranslate(string id, out string result)
	{
		StringTableEntry entry;
		if (m_stringTable == null || string.IsNullOrEmpty(id) || !m_stringTable.TryGetValue(id, out entry))
		{
			result = null;
			return false;
		}

		result = entry.Value;
		return true;
	}

	public bool TryTranslateWithParameter(string id, out string result, params object[] parameters)
	{
		if (m_stringTable == null || string.IsNullOrEmpty(id) || !TryTranslate(id, out result))
		{
			result = null;
			return false;
		}

		// With template "Score {0}" and parameters {5} the result is "Score 5". If formatting
		// throws, as "Score {1}" with one parameter would, result keeps the raw template and the
		// method still returns true.
		try
		{
			result = LocalizationUtils.SharedStringBuilder.AppendFormat(result, parameters).ToString();
		}
		catch
		{
			Log.Warning("Exception while formatting string id: " + id + ", format string: " + result + ", parameter: " + parameters.ToString());
		}
		return true;
	}
}
