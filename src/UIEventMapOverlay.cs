/*
 * Overlay shown while the player is inside a map event. It displays the city and region names, a
 * countdown to the event's end date and a preview of the next reward the player can qualify for.
 * Show stores the event and calls RefreshRewards, which UIEvents also calls after each reward
 * qualification so the preview moves forward. Closing hides the overlay and asks the owning
 * UIEvents to exit the event.
 */
using MM;
using MelriLor.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIEventMapOverlay : MonoBehaviour
{
	public Animator Anim;

	[SerializeField]
	private UIEvents m_context;

	[SerializeField]
	private Text m_regionName;

	[SerializeField]
	private Text m_cityName;

	[SerializeField]
	private TextTimer m_endsInTimer;

	[Header("Daily"), SerializeField]
	private GameObject m_dailyRewardHolder;

	[SerializeField]
	private SpriteResourceLoader m_dailyRewardIcon;

	[Header("Weekly"), SerializeField]
	private GameObjectResourceLoader m_bossMonsterPortrait;

	[SerializeField]
	private GameObjectResourceLoader m_bossMonsterLogo;

	[SerializeField]
	private GameObject m_weeklyArtifactHolder;

	[SerializeField]
	private GameObjectResourceLoader m_artifact;

	[SerializeField]
	private LocalizeText m_artifactName;

	private MapEvent mMapEvent;

	public void Show(MapEvent mapEvent)
	{
		base.gameObject.SetActive(true);
		m_cityName.SetText(mapEvent.Definition.CityDefinition.LocalizedName);
		// Only the first zone's territory name is used as the region name.
		m_regionName.SetText(mapEvent.Definition.CityDefinition.Zones[0].TerritoryName);
		m_endsInTimer.Expires = mapEvent.EndDate;
		mMapEvent = mapEvent;
		RefreshRewards();
	}

	public void RefreshRewards()
	{
		if (mMapEvent.Definition.Type == Definitions.EventDefinition.EventType.Daily)
		{
			// Daily events and weekly artefact rewards set ElementType to 5. Monster rewards set
			// it to the monster's element instead.
			Anim.SetInteger("ElementType", 5);
			m_bossMonsterPortrait.gameObject.SetActive(false);
			m_bossMonsterLogo.gameObject.SetActive(false);
			m_weeklyArtifactHolder.SetActive(false);
			m_dailyRewardHolder.SetActive(true);
			Definitions.RewardDefinition nextQualifiableReward = mMapEvent.GetNextQualifiableReward();
			List<RewardsManifest.Reward> list = new List<RewardsManifest.Reward>();
			GameManifest.Instance.Rewards.GetRewardSprites(nextQualifiableReward, ref list, true);
			// Only the first sprite returned for the reward is shown, so the list must not be
			// empty here.
			m_dailyRewardIcon.Resource = list[0].SpriteResource;
		}
		else if (mMapEvent.Definition.Type == Definitions.EventDefinition.EventType.Weekly)
		{
			m_dailyRewardHolder.SetActive(false);
			Definitions.RewardDefinition nextQualifiableReward2 = mMapEvent.GetNextQualifiableReward();
			// A weekly reward with an artefact identifier shows the artefact and its localized
			// name. Any other weekly reward is treated as a monster reward.
			if (!string.IsNullOrEmpty(nextQualifiableReward2.ArtefactIdentifier))
			{
				Anim.SetInteger("ElementType", 5);
				m_bossMonsterPortrait.gameObject.SetActive(false);
				m_bossMonsterLogo.gameObject.SetActive(false);
				m_weeklyArtifactHolder.SetActive(true);
				m_artifact.Resource = GameManifest.Instance.Artefacts.GetResourceByIdentifier(nextQualifiableReward2.ArtefactIdentifier);
				m_artifactName.SetKey(nextQualifiableReward2.ArtefactIdentifier);
			}
			else
			{
				m_bossMonsterPortrait.gameObject.SetActive(true);
				m_bossMonsterLogo.gameObject.SetActive(true);
				m_weeklyArtifactHolder.SetActive(false);
				// Builds a monster definition from the reward's monster identifier only to read
				// its graphics and element.
				Definitions.MonsterDefinition monsterDefinition = MonsterFactory.CreateMonsterDefinition(nextQualifiableReward2.MonsterIdentifier, 1, 0, 1);
				MonsterManifest.MonsterGraphics graphics = monsterDefinition.Payload.GetGraphics(0);
				// The element identifier is cast to int so the animator can pick its visuals by
				// element.
				Anim.SetInteger("ElementType", (int)monsterDefinition.Element.Identifier);
				m_bossMonsterPortrait.Resource = graphics.BattlePortrait;
				m_bossMonsterLogo.Resource = graphics.MonsterLogo;
			}
		}
	}

	public void UIClose()
	{
		base.gameObject.SetActive(false);
		m_context.ExitEvent();
	}

	public void ShowEventInfo()
	{
		Singleton<WindowFlow>.Instance.Trigger("EventDailyInfoPopup");
	}
}
