using MM;
using MM.Online;
using MelriLor.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleWaveMonsters
{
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
}
