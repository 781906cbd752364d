using System.Linq;

using UnityEngine;

/// <summary>
/// The "win" root displays and controls loot from battle, this is only displayed on victory
/// </summary>
public class MonsterWinRoot : MonoBehaviour
{
	public MonsterPortrait Boss;
	public MonsterDetail BossDetail;

	private void OnEnable()
	{
		var results = MelriLor.Core.Singleton<BattleResults>.Instance;
		// A captured monster is preferred over the battle's boss.
		if (results.CaptureMonster != null)
		{
			Boss.Monster = results.CaptureMonster;
			BossDetail.Init(results.CaptureMonster);
		}
		else
		{
			Boss.Monster = MelriLor.Core.Singleton<BattleContext>.Instance.BossMonster;
            BossDetail.Init(MelriLor.Core.Singleton<BattleContext>.Instance.BossMonster);
        }
	}

	/// <summary>
	/// Event handler for when we click continue
	/// </summary>
	public void UIContinueClicked()
	{
		MelriLor.Core.Singleton<WindowFlow>.Instance.Trigger("Content");
	}
}
