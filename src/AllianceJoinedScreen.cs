/*
 * Shows the name and faction colours of the player's alliance on a loaded banner, then restarts
 * the intro animation.
 */
using MelriLor.Core;
using Alliance = MM.Online.Alliance;
using UnityEngine;
using UnityEngine.UI;

public class AllianceJoinedScreen : MonoBehaviour 
{
	[Header("UI Elements")]
	[SerializeField] private Text m_allianceNameText;
	[SerializeField] private GameObjectResourceLoader m_bannerHolder;
	[SerializeField] private Animator m_animator;

	private void Awake()
	{
		// The handler is attached before Resource is set, so it is already in place when the
		// banner object is handed over.
		m_bannerHolder.OnRetained += PopulateScreen;
		m_bannerHolder.Resource = GameManifest.Instance.GenericGraphicsManifest.JoinFactionBanner;
	}

	void PopulateScreen(GameObject banner)
	{
		PlayerState playerData = Singleton<PlayerState>.Instance;

		if (playerData.Alliance.Alliance != null)
		{
			Alliance allianceData = playerData.Alliance.Alliance;

			m_allianceNameText.text = allianceData.Name;

			Element.Type currentElement = AllianceHUBScreen.FactionMappings[(int)allianceData.FactionType];
			banner.GetComponentInChildren<ElementalColouring>().CurrentElement = currentElement;
			banner.GetComponentInChildren<AllianceMeshPopulator>().SetElement(currentElement);
		}

		// This runs even when there is no alliance, so the animation still plays.
		m_animator.Rebind();
		m_animator.enabled = true;
	}

}
