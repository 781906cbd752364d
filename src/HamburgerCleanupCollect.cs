/*
 * Provides the collect button for ready cleanups on the player's map. Its state and count badge
 * are recomputed on enable, and on city updates while the active map is the player's map; a click
 * submits all ready cleanups.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

public class HamburgerCleanupCollect : MonoBehaviour {
	[SerializeField] private UberButton m_collectButton;
    [SerializeField] private GameObject m_collectBadge;
    [SerializeField] private Text m_collectBadgeText;
    private PlayerState m_state;

	void OnEnable() {
		m_state = Singleton<PlayerState>.Instance;
		if (m_state) {
			PlayerStateMapBase.MapCityUpdated += OnMapCityUpdated;
		}
		UpdateButtonState();
	}

	void OnDisable() {
		if (m_state) {
			PlayerStateMapBase.MapCityUpdated -= OnMapCityUpdated;
		}
	}

	public void OnCollectClicked() {
		NodeFinishCleanup(m_state.Map.ReadyCleanups);
	}

	private void NodeFinishCleanup(System.Collections.Generic.List<int> nodes) {
		// The button goes inactive before the request and stays so until UpdateButtonState runs
		// again.
		m_collectButton.ButtonState = ButtonType.Inactive;
		m_state.Map.NodeFinishCleanup(nodes);
	}

	public void UpdateButtonState() {
		ButtonType buttonState = ButtonType.Inactive;
		int cleanupReady = m_state.Map.ReadyCleanups.Count;
		if (cleanupReady > 0) {
			buttonState = ButtonType.CTA;
		}
		// Counts above nine are capped; for example, 12 ready shows "9+" with the button in CTA
		// state.
		if(cleanupReady > 9) {
			m_collectBadgeText.text = "9+";
		} else {
			m_collectBadgeText.text = cleanupReady.ToString();
		}

		m_collectBadge.SetActive(cleanupReady > 0);
		m_collectButton.ButtonState = buttonState;
	}

	void OnMapCityUpdated(MapCity city) {
		//Don't update the button if we're not actually on this map
		if (m_state.ActiveMap != m_state.Map) {
			return;
		}

		UpdateButtonState();
	}
}
