/*
 * Plays the activated-skill callout. Show prepares the panel with the animator off and the callout
 * node hidden, sets the elemental chart and vignette, copies the large skill icon and spawns the
 * callout prefab from the pool when already loaded, then slides an icon copy from the card's skill
 * icon to its target. Only then does it enable the animator, trigger the enter animation, shake
 * the camera and wait for Proceed; Hide triggers End, and disabling returns the callout to the
 * pool.
 */
using System.Collections;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class SkillCallout : MonoBehaviour
{

	[SerializeField] private Image m_skillIcon;
	[SerializeField] private Transform m_calloutLocator;
	[SerializeField] private GameObject m_calloutNode;
	[SerializeField] private GameObject m_elementalChart;
	[SerializeField] private Animator m_animator;
	[SerializeField] private SpriteRenderer m_transitionSkillIcon;
	[SerializeField] private Vector3 m_transitionStartScale;
	[SerializeField] private AnimTweenTarget m_transitionTweenTarget;
	[SerializeField] private ElementalColouring m_vignette;

	private GameObject m_calloutObject;
	private bool m_proceed;

	private static int s_calloutEnter = Animator.StringToHash("CalloutEnter");
	private static int s_calloutEnterNoTarget = Animator.StringToHash("CalloutEnterNoTarget");
	private static int s_end = Animator.StringToHash("End");

	public void Proceed()
	{
		m_proceed = true;
	}

	private void OnDisable()
	{
		if (m_calloutObject == null)
		{
			return;
		}
		SceneSingleton<ObjectPool>.Instance.Despawn(m_calloutObject);
		m_calloutObject = null;
	}

	private IEnumerator DoSlideIn(Monster monster)
	{
		Transform startTransform = monster.MonstersCard.ActivatedSkill.Icon.transform;
		Transform slideInSkillTransform = m_transitionSkillIcon.transform;
		slideInSkillTransform.position = startTransform.position;
		slideInSkillTransform.rotation = startTransform.rotation;
		// The copy starts at the card icon's position and rotation but a fixed inspector scale,
		// then tweens to the target.
		slideInSkillTransform.localScale = m_transitionStartScale;

		m_transitionSkillIcon.gameObject.SetActive(true);
		yield return m_transitionTweenTarget.DoTween(slideInSkillTransform);
		m_transitionSkillIcon.gameObject.SetActive(false);
	}

	public IEnumerator Show(Monster monster, bool hasTarget, bool showElementalChart)
	{
		m_animator.enabled = false;
		m_calloutNode.SetActive(false);
		gameObject.SetActive(true);
		m_elementalChart.SetActive(showElementalChart);
		m_vignette.CurrentElement = monster.Element.Identifier;

		Skills.ActivatedSkill selectedSkill = monster.ActivatedSkills.SelectedSkill;
		MonsterCardActivatedSkill activatedSkill = monster.MonstersCard.ActivatedSkill;

		if (activatedSkill.ActiveSkillIconLarge != null)
		{
			SpriteResource sprite = activatedSkill.ActiveSkillIconLarge;			
			m_skillIcon.sprite = sprite;
			m_transitionSkillIcon.sprite = sprite;
		}
		// The callout prefab is spawned only if its resource is already loaded; otherwise the
		// callout plays without it.
		if (activatedSkill.ActiveSkillCallout && activatedSkill.ActiveSkillCallout.ResourceLoaded)
		{
			m_calloutObject = SceneSingleton<ObjectPool>.Instance.Spawn(activatedSkill.ActiveSkillCallout.Asset, m_calloutLocator);
		}

		yield return DoSlideIn(monster);
		// The flag is cleared after the slide, so a Proceed call made before this point is
		// discarded and the wait below needs a fresh one.
		m_proceed = false;

		m_calloutNode.SetActive(true);
		m_animator.enabled = true;

		m_animator.SetTrigger(hasTarget ? s_calloutEnter : s_calloutEnterNoTarget);
		SceneSingleton<CameraShake>.Instance.DoWeakShake(0.3f);
		yield return new WaitUntil(() => m_proceed);
	}

	public void Hide()
	{
		m_animator.SetTrigger(s_end);
	}
}
