/*
 * Finds a board layout by comparing the requested id with each resource's object name, returning
 * the first match or null.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoardLayoutsManifest : Manifest
{
	public List<BoardLayoutResource> Resources;
	
	public BoardLayoutResource GetLayout(string id)
	{
		return Resources.Find(layout => layout.name == id);
	}
}
