using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core = MelriLor.Core;

public class PostGameExperiencePopulator : MonoBehaviour
{
	[SerializeField]
	private Animator m_animator = null;
	[SerializeField]
	private NewMonsterSelectContext m_monsterContext = null;
	[SerializeField]
	private NewMonsterSelectPopulator m_populator = null;

	public System.Action MonsterLevelUpFinished = () => { };

	[SerializeField]
	private float m_initialDelay = 0.5f;

	Coroutine m_masterLevelUpRoutine = null;
	Coroutine m_monsterLevelUpRoutine = null;

	bool m_pauseMonsterLevelUp = false;
	bool m_pauseMasterLevelUp = false;

	/// <summary>
	/// Skip the animations after a current step has completed.
	/// </summary>
	public void Skip()
	{
		// Stopping the routine mid-animation leaves the bar partway, so the updater is told to
		// jump to the final master level.
		if (m_masterLevelUpRoutine != null)
		{
	    	StopCoroutine(m_masterLevelUpRoutine);
			m_masterLevelUpRoutine = null;
            SceneSingleton<MasterLevelUpdater>.Instance.UpdateMasterLevel();
		}

		if (m_monsterLevelUpRoutine != null)
		{
	    	StopCoroutine(m_monsterLevelUpRoutine);
			m_monsterLevelUpRoutine = null;

            List<MonsterSelectSlot> portraits = m_populator.PortraitHolders;
            for (int i = 0; i < portraits.Count; i++)
            {
                MonsterPortrait portrait = portraits[i].Portrait;
                if (portrait != null)
                {
                    // Clearing the level info before updating makes the portrait show the
                    // monster's current level rather than the animated one.
                    portrait.SetLevelInfo(null);
                    portrait.UpdateMonsterLevel();
                }
            }
		}
	}

    /// <summary>
    /// Populate the battle team monster portraits.
    /// </summary>
    /// <param name="results">Results.</param>
    public void PopulatePortraits(BattleResults results)
    {
        // grab only non-helpers
        List<Definitions.MonsterDefinition> monsters = results.PlayerMonsters.FindAll(x => x.HelperType == Definitions.HelperType.None);

        m_monsterContext.SetMonsters(monsters, false);
        m_monsterContext.PopulateAll();

        if (results.MonstersExperience != null)
		{
			for (int i = 0; i < monsters.Count; i++)
			{
	            Definitions.MonsterDefinition monster = monsters[i];
	            BattleResults.MonsterExperience monsterXP = results.MonstersExperience.Find(e => e.Monster == monster);

	            // The found entry's Monster is tested instead of the result because the lookup
	            // returns a default value with a null Monster when no match exists.
	            if (monsterXP.Monster != null)
	            {
	                // Pre-battle info is indexed by position in the full team, so the monster's team
	                // index is used; the filtered index would be shifted by helpers before a monster.
	                MonsterLevelInfo preBattle = results.PlayerMonsterLevelInfoBeforeBattle[results.PlayerMonsters.IndexOf(monster)];

                MonsterLevelInfo info = ExperienceHelper.GetLevelUpInfo(preBattle, monsterXP);

                // A level change must still animate, so the portrait is not shown as capped even
                // if the new total has reached the cap.
                if(info.VisuallyChanged)
                {
                    info.Capped = false;
                }
	                MonsterSelectSlot holder = m_populator.PortraitHolders.Find(x => !x.Empty && x.Portrait.Monster == monster);
	                if (holder != null)
	                {
	                    holder.Portrait.SetLevelInfo(info);
	                }
	            }
	        }
		}
	}

	public void PlayMonsterLevelUp()
	{
		// The handle is kept so Skip can stop this routine; starting twice overwrites the handle
		// and leaves the first one running.
		m_monsterLevelUpRoutine = StartCoroutine(PlayMonsterLevelUpCoroutine(Core.Singleton<BattleResults>.Instance));
	}

	IEnumerator PlayMonsterLevelUpCoroutine(BattleResults results)
	{
		IEnumerator coroutine = MonsterLevelUp(results);
		bool pause = false;
		// This loop never checks whether MonsterLevelUp has ended, so once it finishes it keeps
		// yielding its last Current every frame until the pause flag is set.
		while (!pause)
		{
			// Each MoveNext advances one step of MonsterLevelUp, and the yielded value is
			// forwarded so Unity still waits on delays and nested animations.
			coroutine.MoveNext();
			yield return coroutine.Current;
			pause = PauseMonsterLevelUp();
		}
	}

	/// <summary>
	/// Starts the post battle level up animations for Monsters.
	/// </summary>
	/// <param name="results">Results.</param>
	IEnumerator MonsterLevelUp(BattleResults results)
	{
		yield return new WaitForSeconds(m_initialDelay);
		if (results.MonstersExperience != null)
		{
			List<Definitions.MonsterDefinition> team = results.PlayerMonsters;
			// iterate through each monster on the team
			for (int i = 0; i < team.Count; i++)
			{
				Definitions.MonsterDefinition monster = team[i];

				// we don't want to award helpers with experience
				if (monster.HelperType != Definitions.HelperType.None)
				{
					continue;
				}
				// find this monster in battle results by comparing if pointers are the same
				BattleResults.MonsterExperience experience = results.MonstersExperience.Find(e => e.Monster == monster);
				// if the monster was found, the pointer address parity check will pass
				if (experience.Monster != null)
				{
					// the portrait showing this monster (portraits hold only non-helpers)
					MonsterPortrait portrait = m_populator.PortraitHolders.Find(x => !x.Empty && x.Portrait.Monster == monster).Portrait;
					// level info about the monster before the battle started
					MonsterLevelInfo preBattleLevelInfo = results.PlayerMonsterLevelInfoBeforeBattle[i];
					// calculate for the level increases experience grants
					MonsterLevelInfo levelUpInfo = ExperienceHelper.GetLevelUpInfo(preBattleLevelInfo, experience);
					// start the monster experience portion
					yield return portrait.PlayLevelUpAnim(levelUpInfo, experience.ExperienceGained);
				}
			}
		}

		MonsterLevelUpFinished();
	}

	private bool PauseMonsterLevelUp()
	{
		return m_pauseMonsterLevelUp;
	}

	public void PlayMasterLevelUp()
	{
		m_masterLevelUpRoutine = StartCoroutine(PlayMasterLevelUpCoroutine(Core.Singleton<BattleResults>.Instance));
	}

	IEnumerator PlayMasterLevelUpCoroutine(BattleResults results)
	{
		yield return new WaitForSeconds(m_initialDelay);

		IEnumerator coroutine = SceneSingleton<MasterLevelUpdater>.Instance.LevelUpAnim(results.MasterExperience);

		// While paused MoveNext is skipped but Current is still yielded, so the same wait is
		// returned again each frame until the pause is lifted.
		bool finished = false;
		bool pause = false;
		while (!finished)
		{
			if (!pause)
			{
	            // MoveNext returning false means the updater's animation has ended and this
	            // wrapper exits.
	            finished = !coroutine.MoveNext();
			}
			yield return coroutine.Current;
			pause = IsMasterLevelUpPaused();
		}
	}

	public void PauseMasterLevelUp(bool pause)
	{
		m_pauseMasterLevelUp = pause;
	}

	public bool IsMasterLevelUpPaused()
	{
		return m_pauseMasterLevelUp;
	}
}
