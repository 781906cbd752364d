/*
 * Empty base type that the manifest assets derive from.
 */
using UnityEngine;
using MM.Online;

public class Manifest : ScriptableObject
{
	
}
