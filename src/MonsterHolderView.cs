/*
 * Each time it is enabled, shows the monster captured in the latest battle results, or the
 * battle's boss when none was captured, and passes the same definition to both the portrait and
 * the detail panel.
 */
using Definitions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays the captured monster, or the boss monster of the battle
/// </summary>
public class MonsterHolderView : MonoBehaviour
{
	public MonsterPortrait Boss;
	public MonsterDetail BossDetail;

    private void OnEnable()
    {
        var results = MelriLor.Core.Singleton<BattleResults>.Instance;
        if (results.CaptureMonster != null)
        {
            Populate(results.CaptureMonster);
        }
        else
        {
            Populate(MelriLor.Core.Singleton<BattleContext>.Instance.BossMonster);
        }
    }

    public void Populate(MonsterDefinition definition)
	{
        Boss.Monster = definition;
        BossDetail.Init(definition);
    }
}
