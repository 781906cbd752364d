/*
 * Damage readout for an enemy attack: shows the base value, then after a delay counts to the final
 * value with a tick sound and a bump animation, while an arrow icon marks an elemental multiplier.
 */
using System.Collections;
using UnityEngine;

public class EnemyDamageValue : MonoBehaviour
{
	[SerializeField] private Animator m_animator;
	[SerializeField] private Transform m_arrowIconTransform;
	[SerializeField] private TextValueAnimator m_text;
	[SerializeField] private ElementalColouring m_elementalColouring;

	private static int s_damageBump = Animator.StringToHash("DamageBump");
	private static int s_return = 	Animator.StringToHash("Return");
	private static int s_apply = 	Animator.StringToHash("Apply");

	private static Quaternion s_flipRotation = Quaternion.AngleAxis(180.0f, Vector3.forward);

	public void Show(int baseDamage, int finalDamage, float finalDamageDelay, Element.Type type, float elementMultiplier)
	{
		// Multiplier above 1 leaves the arrow unrotated, below 1 rotates it 180 degrees about the
		// forward axis, and exactly 1 hides it; e.g. 1.5 unrotated, 0.5 flipped.
		m_arrowIconTransform.localRotation = (elementMultiplier > 1.0f) ? Quaternion.identity : s_flipRotation;
		m_arrowIconTransform.gameObject.SetActive(elementMultiplier != 1.0f);

		m_elementalColouring.CurrentElement = type;

		gameObject.SetActive(true);
		StartCoroutine(ShowDamageSequence(baseDamage, finalDamage, finalDamageDelay));
	}

	public void Hide(bool apply)
	{
		// Apply and Return are alternative exit animations chosen by the caller.
		m_animator.SetTrigger(apply ? s_apply : s_return);
	}

	private IEnumerator ShowDamageSequence(int baseDamage, int finalDamage, float finalDamageDelay)
	{
		m_text.SetRange(baseDamage, baseDamage);
		// Equal values skip the delay, sound and bump, leaving the base number shown.
		if (baseDamage == finalDamage)
		{
			yield break;
		}

		yield return new WaitForSeconds(finalDamageDelay);

		// Rising damage plays the tick-up sound and falling damage the tick-down one; e.g. 10 to
		// 15 ticks up.
		if(baseDamage < finalDamage)
		{
			SceneSingleton<AudioTriggerManager>.Instance.TriggerAudio(AudioTriggerIDs.Instance.BattleUI.AttackValueTickUp, m_text.gameObject);
		}
		else
		{
			SceneSingleton<AudioTriggerManager>.Instance.TriggerAudio(AudioTriggerIDs.Instance.BattleUI.AttackValueTickDown, m_text.gameObject);
		}

		m_animator.SetTrigger(s_damageBump);
		m_text.SetRange(baseDamage, finalDamage);
	}
}
