/*
 * Plays a monster voice when the battle flow reports a pick. The handler looks up that player's
 * attacking monster and asks the voice manager to play its voice at the monster with chance 100.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;

public class AudioBattleSFXManager : MonoBehaviour
{
	[SerializeField] BattleFlow m_battleFlow;
	[SerializeField] Battle m_battle;
	[SerializeField] MatchingState m_matchingState;

	private AudioMonsterVoiceManager m_audioMonsterVoiceManager;

    private void Start()
    {
        m_audioMonsterVoiceManager = Singleton<AudioMonsterVoiceManager>.Instance;
    }

    /// <summary>
    /// The subscription follows the enable state and is removed again in OnDisable.
    /// </summary>
    void OnEnable ()
	{
		m_battleFlow.MonsterPicked += MonsterSelected;
	}

	void OnDisable ()
	{
	    m_battleFlow.MonsterPicked -= MonsterSelected;
    }

	void MonsterSelected (Player player)
	{
		var monster = m_battle.GetAttackingMonster (player.PlayerType);
        m_audioMonsterVoiceManager.PlayerMonsterVoice(monster.Definition, 100, monster.gameObject);
	}

	void StartCascade (List<Gem> gems)
	{
	}

	void UpdateCascade (int gemCount)
	{
	}

	void FinishCascade (int gemCount)
	{
		ResetCascade ();
	}

	void ResetCascade ()
	{
	}
}
