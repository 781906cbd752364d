/*
 * ScriptableObject holding the list of board layouts; Instance loads the Resources asset named
 * BoardLayoutsDatabase whenever s_instance is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoardLayoutsDatabase : ScriptableObject
{
    private const string PATH = "Assets/Data/Board/layouts/";

    private static BoardLayoutsDatabase s_instance = null;
    public List<BoardLayout> All = new List<BoardLayout>();

    public static BoardLayoutsDatabase Instance
    {
        get
        {
            if (s_instance == null)
                return Resources.Load<BoardLayoutsDatabase>("BoardLayoutsDatabase");

            return s_instance;
        }
    }

    public void Reload()
    {
        
    }
}
