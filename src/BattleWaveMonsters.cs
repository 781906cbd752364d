using MM;
using MM.Online;
using MelriLor.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BattleWaveMonsters
{
	public List<Definitions.MonsterDefinition> OpponentMonsterDefinitions = new List<Definitions.MonsterDefinition>();
	public List<Monster>						OpponentMonsters			= new List<Monster>();
	public Definitions.MonsterDefinition		Boss;

	//-----------------------------------------------------------------------
	// Properties
	//-----------------------------------------------------------------------
	public bool IsLoaded { get; private set; }

	//-----------------------------------------------------------------------
	// Methods
	//-----------------------------------------------------------------------
	public IEnumerator Load( MonoBehaviour owner )
	{
		// Definitions whose prefab cannot be found are skipped, so OpponentMonsters can hold fewer
		// entries than the definition list.
		foreach( Definitions.MonsterDefinition definition in OpponentMonsterDefinitions )
		{
			GameObject prefab = null;
			if( definition.PrefabIdentifier > -1 )
			{
				MonsterRequest definitionPrefabRequest = MonsterRequest.GetPrefabRequest( definition.PrefabIdentifier );
				// A duplicate request is already loading elsewhere, so this waits for its prefab
				// instead of starting it again.
				if( definitionPrefabRequest.Status != AssetBundleLoadAssetOperation.RequestStatus.Duplicate )
				{
					yield return owner.StartCoroutine(definitionPrefabRequest);
				}
				else
				{
					// Waits with no limit; if the other load never yields a prefab this coroutine
					// never finishes.
					yield return new WaitWhile( () => definitionPrefabRequest.Prefab == null);
				}
				prefab = definitionPrefabRequest.Prefab;
			}
			else
			{
				prefab = BattlePrefabs.Instance.FindMonsterPrefab( definition );
			}

			if( prefab == null )
			{
				continue;
			}

			Monster monster = MelriLor.FenbeLio.CoreObjectManager.SpawnPrefab<Monster>( prefab );
			monster.Init( definition );

			OpponentMonsters.Add( monster );
		}

		IsLoaded = true;
	}

	public void Unload()
	{
		// Destroys the spawned monster objects as well as clearing the list, so Load can build a
		// fresh wave.
		OpponentMonsters.ForEach( m => Object.Destroy( m.gameObject ) );
		OpponentMonsters.Clear();

		IsLoaded = false;
	}
}
