/*
 * Loads a battle scene. It unloads unused assets and reloads the game manifest and monster
 * factory, then prefetches every player monster and every opponent in each wave. Next it caches
 * and loads the battle context before enabling the board and game objects. When no BattleContext
 * exists, it sets up and starts a debug battle first. The last step calls BootLoader.Loaded, which
 * hides the loading screen opened by BootLoader.Loading.
 */
using System.Collections;
using System.Collections.Generic;
using MM;
using Definitions;
using MM.Online.Requests;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class GameResourcesLoader : MonoBehaviour, ISceneLoader
{
    public GameObject GemFactory;
    public GameObject Board;
	public GameObject Game;
	public GameObject m_pauseButton;
    public AudioBattleMusicManager BattleMusicManager;
    public Text FenbeLioID;

    public IEnumerator Load()
    {
		Funnel.TrackNodeLoading();

		Singleton<BattleContext>.Instance.PrepareBattleLoad();

        // The pause button is only available once NODE_3 is completed.
        m_pauseButton.SetActive(NUF.NodeCompleted(NodeId.NODE_3));

		MM.Log.DebugYellow( "Load" );

        yield return Resources.UnloadUnusedAssets();
		yield return GameManifest.Load();

		yield return Singleton<MonsterFactory>.Instance.Load();

		for ( int i = 0; i < Singleton<BattleContext>.Instance.PlayerMonsterDefinitions.Count; ++i ) {
			MonsterDefinition def = Singleton<BattleContext>.Instance.PlayerMonsterDefinitions[i];
			Singleton<ResourceObjectPrefetcher>.Instance.PrefetchMonster( def.Payload, true );
		}

		for ( int i = 0; i < Singleton<BattleContext>.Instance.Waves.Count; ++i ) {
			BattleWave battleWave = Singleton<BattleContext>.Instance.Waves[i];
			List<MonsterDefinition> opponentMonsterDefinitions = battleWave.OpponentMonsters;

			for ( int j = 0; j < opponentMonsterDefinitions.Count; ++j ) {
				MonsterDefinition def = opponentMonsterDefinitions[j];
				Singleton<ResourceObjectPrefetcher>.Instance.PrefetchMonster( def.Payload, true );
			}
		}

		// Debug battle on layout1 with three opponents and four players, all made by
		// CreateDefaultMonsterDefinition(5, 1, ...).
		if( !Singleton<BattleContext>.Exists )
		{
			List<MonsterDefinition> opponents = new List<MonsterDefinition>
			{
				MonsterFactory.CreateDefaultMonsterDefinition(5, 1, Player.Type.Opponent),
				MonsterFactory.CreateDefaultMonsterDefinition(5, 1, Player.Type.Opponent),
				MonsterFactory.CreateDefaultMonsterDefinition(5, 1, Player.Type.Opponent)
			};
			List<MonsterDefinition> players = new List<MonsterDefinition>
			{
				MonsterFactory.CreateDefaultMonsterDefinition(5, 1, Player.Type.Human),
				MonsterFactory.CreateDefaultMonsterDefinition(5, 1, Player.Type.Human),
				MonsterFactory.CreateDefaultMonsterDefinition(5, 1, Player.Type.Human),
				MonsterFactory.CreateDefaultMonsterDefinition(5, 1, Player.Type.Human)
			};
			Singleton<BattleContext>.Instance.SetupBattle(new DebugBattle("layout1", players, opponents));
			Singleton<BattleContext>.Instance.StartBattle();
		}

        GemFactory.SetActive(true);
        Board.SetActive(true);

		SceneSingleton<BootLoader>.Instance.LoadingDetailText = "LOADING_MONSTERS";
        // Cache runs to completion before Load starts.
        yield return Singleton<BattleContext>.Instance.Cache( true );
        yield return Singleton<BattleContext>.Instance.Load();

		Game.SetActive(true);

		SceneSingleton<Battle>.Instance.ResetBattle( true );

		BattleMusicManager.SetUpMusicStates();

		var userService = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>();
		this.FenbeLioID.text = string.Format("FenbeLioID: {0}", userService.CurrentUser.FenbeLioID);

		MM.Log.DebugYellow( "BootLoader.Instance.Loaded()" );

		// Stays last because it hides the loading screen, so every step above runs behind it.
		SceneSingleton<BootLoader>.Instance.Loaded();
    }

    public IEnumerator Unload()
    {
		yield break;
    }

	/// <summary>
	/// When the app returns from the background outside the tutorial, clicks the pause button by
	/// invoking its onClick handlers.
	/// </summary>
	void OnApplicationPause( bool paused )
	{
		if (!paused && !SceneSingleton<TutorialView>.Instance.Viewing)
		{
			m_pauseButton.GetComponent<Button>().onClick.Invoke();
		}
	}
}
