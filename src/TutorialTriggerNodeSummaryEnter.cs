/*
 * Ties a tutorial step to the map node summary popup: showing the popup runs m_step on m_object,
 * and pressing its enter button finishes the tutorial view. The handlers are attached only while
 * this component is enabled.
 */
using UnityEngine;

public class TutorialTriggerNodeSummaryEnter : MonoBehaviour
{
	[SerializeField]
	private MapNodeSummaryPopup m_popup;
	[SerializeField]
	private TutorialStep m_step;
	[SerializeField]
	private TutorialObject m_object;

	private void OnEnable()
	{
		m_popup.Shown += OnShown;
		m_popup.EnterClicked += OnEnterClicked;
	}

	private void OnDisable()
	{
		m_popup.Shown -= OnShown;
		m_popup.EnterClicked -= OnEnterClicked;
	}

	private void OnShown()
	{
		TutorialManager.ExecuteStep(m_step, m_object);
	}

	private void OnEnterClicked()
	{
		TutorialView.Instance.Finish();
	}
}
