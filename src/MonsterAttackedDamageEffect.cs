/*
 * Shows a damage or heal amount on a monster and plays the matching animation trigger.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterAttackedDamageEffect : MonoBehaviour
{
	[SerializeField] 
	private Text m_damageText = null;

	[SerializeField] 
	private Animator m_animator = null;

	private static int s_hitTrigger = Animator.StringToHash("Hit");
	private static int s_healTrigger = Animator.StringToHash("Heal");

	public void SetDamageValue(int damage, bool hit)
	{
		// The "#,0" format adds group separators, so 12345 shows as 12,345 under a culture that
		// uses commas.
		m_damageText.text = damage.ToString("#,0");
		m_animator.SetTrigger(hit ? s_hitTrigger : s_healTrigger);
	}
}
