/*
 * Lets a chat box hand over its GameObject and integer index.
 */
using UnityEngine;

public interface IChatBox
{
	GameObject GetGameObject();

	int GetIndex();
}
