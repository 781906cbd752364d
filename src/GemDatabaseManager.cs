/*
 * Exposes the scene singleton's gem database through a static property.
 */
using UnityEngine;

public class GemDatabaseManager : SceneSingleton<GemDatabaseManager>
{
	[SerializeField]
	private Definitions.GemDatabase m_gemDatabase;

	public static Definitions.GemDatabase Database
	{
		get
		{
			return SceneSingleton<GemDatabaseManager>.Instance.m_gemDatabase;
		}
	}
}
