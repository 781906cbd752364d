/*
 * Holds credits entry data and a ScriptableObject list of those entries, filled from a
 * two-dimensional string table.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CreditsEntry
{
    public enum EntryType
    {
        Header,
        Entry,
        Space,
        Copyright,
        Version,
        Invalid
    };

    [SerializeField]
    public string Text;

    [SerializeField]
    public EntryType Type;


    public CreditsEntry(string text, EntryType type)
    {
        Text = text;
        Type = type;
    }
}

public class CreditsDatabase : ScriptableObject
{
    static CreditsDatabase s_instance = null;

    [SerializeField]
    public List<CreditsEntry> Entries;

    /// <summary>
    /// Each index i along the second dimension is one record, where data[0,i] is the text and
    /// data[1,i] is the type name. Index 0 is skipped as a header, records with an empty type are
    /// dropped, and a type name that is not an EntryType member makes Enum.Parse throw.
    /// </summary>
    public void Init( string[,] data )
    {
        Entries = new List<CreditsEntry>();

        // start at one to skip header
        for (int i = 1; i <= data.GetUpperBound(1); ++i)
        {
            string type = data[1, i];
            if (!string.IsNullOrEmpty(type))
            {
                var entry = new CreditsEntry(data[0,i], (CreditsEntry.EntryType)System.Enum.Parse (typeof(CreditsEntry.EntryType), type));
                Entries.Add(entry);       
            }
        }
    }
}
