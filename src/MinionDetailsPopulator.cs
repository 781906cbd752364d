/*
 * Shows portraits of the non-boss opponents across all battle waves, filling the pooled loaders in
 * order and hiding any that are left over.
 */
using MelriLor.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MinionDetailsPopulator : MonoBehaviour
{
	[SerializeField]
	private List<GameObjectResourceLoader> MinionPortraits;

	[SerializeField]
	private GridLayoutGroup m_GridLayoutGroup;

	private void OnEnable()
	{
		int portraitsUsed = 0;
		List<BattleWave> waves = Singleton<BattleContext>.Instance.Waves;
		bool isPortrait = Screen.width < Screen.height;
		if ((bool)m_GridLayoutGroup)
		{
			// A portrait screen uses 4 grid columns or rows and landscape uses 2, depending on the
			// grid's constraint mode.
			m_GridLayoutGroup.constraintCount = (isPortrait ? 4 : 2);
		}
		MinionPortraits.ForEach(delegate(GameObjectResourceLoader res)
		{
			res.gameObject.SetActive(false);
		});
		for (int i = 0; i < waves.Count; i++)
		{
			BattleWave battleWave = waves[i];
			for (int j = 0; j < battleWave.OpponentMonsters.Count; j++)
			{
				Definitions.MonsterDefinition monsterDefinition = battleWave.OpponentMonsters[j];
				MonsterManifest.MonsterGraphics graphics = monsterDefinition.Payload.GetGraphics(monsterDefinition);
				// Extra opponents are skipped once the pool is full, as are bosses and monsters
				// without an avatar portrait. For example, with 6 loaders and 9 eligible minions,
				// only the first 6 are shown.
				if (portraitsUsed < MinionPortraits.Count && !monsterDefinition.BossMonster && (bool)graphics.AvatarPortrait)
				{
					MinionPortraits[portraitsUsed].Resource = graphics.AvatarPortrait;
					MinionPortraits[portraitsUsed].gameObject.SetActive(true);
					portraitsUsed++;
				}
			}
		}
	}
}
