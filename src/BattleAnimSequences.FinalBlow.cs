using System.Collections;
using UnityEngine;

public partial class BattleAnimSequences
{
	/// <summary>
	/// The human's active monster and the camera move in for the finishing blow, the callout and the
	/// slashes on the target play, then everything returns to its place.
	/// </summary>
	private IEnumerator DoFinalBlowSeqImpl(Monster target, int damage)
	{
		m_pauseButton.SetActive(false);
		FinalBlowCallout finalBlowCallout = SceneSingleton<ObjectPool>.Instance.SpawnByComponent(m_finalBlowCalloutPrefab, null, false);
		FinalBlowSlashes finalBlowSlashes = SceneSingleton<ObjectPool>.Instance.SpawnByComponent(m_finalBlowSlashesPrefab, target.transform, false);
		MonsterLocator attacker = m_playerMonsters.Find(l => l.Monster == m_battle.PlayerMonster);

		float waitTime = UpdateCameraPosition(CameraTweenTarget.FinalBlowStart, false);
		waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(attacker, TweenTarget.FinalBlowStart, false));
		yield return new WaitForSeconds(waitTime);

		yield return finalBlowCallout.Show();

		m_battle.PlayerMonster.MonstersCard.StartFinalBlow(damage);
		finalBlowSlashes.Initialise();
		finalBlowSlashes.Show(target);
		yield return new WaitForSeconds(UpdateCameraPosition(CameraTweenTarget.FinalBlowZoom, false));

		yield return finalBlowSlashes.Finish(false);
		m_battle.PlayerMonster.MonstersCard.FinishFinalBlow();

		waitTime = UpdateCameraPosition(CameraTweenTarget.Origin, false);
		waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(attacker, TweenTarget.FinalBlowEnd, false));
		yield return new WaitForSeconds(waitTime);

		m_endGameSequenceCompleted = true;
	}
}
