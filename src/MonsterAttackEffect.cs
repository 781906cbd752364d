/*
 * Plays an attack animation on a target monster, chosen by the elemental multiplier, and offers
 * rumble, camera shake and critical display methods. Attack parents this object and a critical
 * card effect under the target, records the target's rumbler and card, sets the damage counter
 * range and side trigger, then waits a strength-specific time. FinishAttack follows, waiting until
 * both objects are inactive before unparenting them, so the next attack starts from a finished
 * effect.
 */
using System.Collections;

using UnityEngine;

public class MonsterAttackEffect : MonoBehaviour
{
	[SerializeField]
	private Animator m_animator;

	[SerializeField]
	private TextValueAnimator m_value;

	[SerializeField]
	private GameObject m_criticalPrefab;

	[SerializeField]
	private GameObject m_criticalCardPrefab;

	[SerializeField]
	private float m_weakWaitDuration = 2f;

	[SerializeField]
	private float m_mediumWaitDuration = 2f;

	[SerializeField]
	private float m_strongWaitDuration = 2f;

	private static int s_weakAnim = Animator.StringToHash("Weak");
	private static int s_mediumAnim = Animator.StringToHash("Medium");
	private static int s_strongAnim = Animator.StringToHash("Strong");

	private static int s_playerSwitch = Animator.StringToHash("Player");
	private static int s_enemySwitch = Animator.StringToHash("Enemy");

	private GameObject m_criticalFX;
	private GameObject m_criticalCardFX;

	/// <summary>
	/// Set on each Attack from wasCritical; ShowCritical does nothing while it is false.
	/// </summary>
	private bool m_showCritical;

	private MonsterCard m_targetMonsterCard;
	private MonsterRumbler m_targetMonsterRumbler;

	private void Awake()
	{
		m_criticalFX = Instantiate<GameObject>(m_criticalPrefab);
		m_criticalFX.SetActive(false);

		m_criticalCardFX = Instantiate<GameObject>(m_criticalCardPrefab);
		m_criticalCardFX.SetActive(false);
	}

	public void ShowCritical()
	{
		if(!m_showCritical)
		{
			return;
		}

		m_criticalFX.gameObject.SetActive(true);
		m_criticalCardFX.gameObject.SetActive(true);
	}
	
	public void DoWeakRumble(float duration)
	{
		// Null before the first Attack, or when the target has no MonsterRumbler; the rumble and
		// card flash are then skipped.
		if(m_targetMonsterRumbler == null)
		{
			return;
		}

		m_targetMonsterRumbler.DoWeakRumble(duration);
		m_targetMonsterCard.Flash();
	}

	public void DoNormalRumble(float duration)
	{
		if(m_targetMonsterRumbler == null)
		{
			return;
		}

		m_targetMonsterRumbler.DoNormalRumble(duration);
		m_targetMonsterCard.Flash();
	}

	public void DoStrongRumble(float duration)
	{
		if(m_targetMonsterRumbler == null)
		{
			return;
		}

		m_targetMonsterRumbler.DoStrongRumble(duration);
		m_targetMonsterCard.Flash();
	}

	public void DoCameraWeakRumble(float duration)
	{
		SceneSingleton<CameraShake>.Instance.DoWeakShake(duration);
	}

	public void DoCameraNormalRumble(float duration)
	{
		SceneSingleton<CameraShake>.Instance.DoNormalShake(duration);
	}

	public void DoCameraStrongRumble(float duration)
	{
		SceneSingleton<CameraShake>.Instance.DoStrongShake(duration);
	}

	public IEnumerator Attack(Monster source, Monster destination, float damage, bool wasCritical)
	{
		// A dead source ends the coroutine before anything is moved or shown.
		if (!source.Health.Alive)
		{
			yield break;
		}

		Battle battle = SceneSingleton<Battle>.Instance;
		gameObject.SetActive(true);
		transform.SetParent(destination.transform, false);
		m_criticalCardFX.transform.SetParent(destination.transform, false);
		// Boss targets get a card effect stretched to 1.9 on x; others use unit scale.
		m_criticalCardFX.transform.localScale = destination.Definition.BossMonster ? new Vector3(1.9f, 1.0f, 1.0f) : Vector3.one;

		m_targetMonsterRumbler = destination.GetComponent<MonsterRumbler>();
		m_targetMonsterCard = destination.MonstersCard;
		m_value.SetRange(0, (int)damage);
		m_showCritical = wasCritical;
		// Uses the Player trigger when the target's opponent is the human side, otherwise Enemy.
		m_animator.SetTrigger(destination.OpponentPlayer == Player.Type.Human ? s_playerSwitch : s_enemySwitch);

		float elementMultiplier = source.Element.Multiplier(destination.Element);

		// Below 1 plays Weak, above 1 Strong, exactly 1 Medium; a multiplier of 0.5 plays Weak and
		// waits m_weakWaitDuration.
		if (elementMultiplier < 1)
		{
			m_animator.SetTrigger(s_weakAnim);
			yield return new WaitForSeconds(m_weakWaitDuration);
		}
		else if (elementMultiplier > 1)
		{
			m_animator.SetTrigger(s_strongAnim);
			yield return new WaitForSeconds(m_strongWaitDuration);
		}
		else
		{
			m_animator.SetTrigger(s_mediumAnim);
			yield return new WaitForSeconds(m_mediumWaitDuration);
		}
	}

	public IEnumerator FinishAttack()
	{
		// Checks every frame until both are inactive; neither is deactivated in this class.
		yield return new WaitWhile(() => m_criticalCardFX.activeSelf || gameObject.activeSelf);

		// We want this attack effect to be complete before a subsequent attack effect happens, so we wait for completion

		transform.SetParent(null, false);
		// Detaching both removes them from the target's hierarchy before the next Attack reparents
		// them.
		m_criticalCardFX.transform.SetParent(null, false);
	}
}
