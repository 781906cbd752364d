/*
 * A serializable resource type for GameObject prefabs, with no members of its own.
 */
using UnityEngine;
using System;

[Serializable]
public class GameObjectResource : Resource<GameObject>
{

}
