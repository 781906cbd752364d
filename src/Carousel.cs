/*
 * Builds and animates a slot-machine strip of reward icons that spins and stops with the won
 * reward centered. Initialize creates one icon per configured currency once, adds a shard and an
 * artefact icon, picks the target icon, shuffles the strip and moves the target into the center
 * slot. DoCarousel must run after it to scroll the strip over m_duration and then swap the target
 * for m_iconPrefab. UpdatePosition places every icon, wrapping each around the strip width.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using MM.Online;

public class Carousel : MonoBehaviour
{
	[SerializeField]
	private float m_gap = 150f;

	[SerializeField]
	private float m_duration = 4f;

	/// <summary>
	/// Number of full strip lengths the spin covers before the random extra, used to build
	/// m_offsetScale.
	/// </summary>
	[SerializeField]
	private int m_startPageOffset = 3;

	[SerializeField]
	private SpriteResourceLoader m_iconPrefab;

	[SerializeField]
	private RewardsManifest.CurrencyType[] m_currencies;

	[SerializeField]
	private Transform m_container;
	
	[SerializeField]
	private AnimationCurve m_curve;
	
	[SerializeField]
	private AnimationCurve m_scaleCurve;

	private List<SpriteResourceLoader> m_icons;

	private SpriteResourceLoader m_shardIcon;
	private SpriteResourceLoader m_artefactIcon;
	
	private SpriteResourceLoader m_targetIcon;
	private List<SpriteResourceLoader> m_visibleIcons;

	private float m_carouselWidth;
	private float m_fixedOffset;
	private float m_offsetScale;

	//----------------------------------------------------------------------------------------------------
	private void InitializeIcon(SpriteResourceLoader icon, RewardsManifest.CurrencyType type)
	{
		icon.Resource = GameManifest.Instance.Rewards.GetCurrencyByIdentifier(type, true);
	}

	//----------------------------------------------------------------------------------------------------
	private void TryCreateIcon(ref SpriteResourceLoader icon)
	{
		if (icon != null)
		{
			return;
		}

		icon = Instantiate(m_iconPrefab);
		icon.gameObject.SetActive(true);
		icon.transform.SetParent(m_container, false);
	}

	//----------------------------------------------------------------------------------------------------
	public void Initialize(RewardsManifest.Reward reward)
	{
		// Shows again the icon hidden at the end of the previous spin before a new target is
		// chosen.
		if (m_targetIcon != null)
		{
			m_targetIcon.gameObject.SetActive(true);
		}

		m_targetIcon = null;

		if (m_icons == null)
		{
			m_icons = new List<SpriteResourceLoader>(m_currencies.Length);

			for (int i = 0; i < m_currencies.Length; ++i)
			{
				var icon = Instantiate(m_iconPrefab);
				icon.gameObject.SetActive(true);
				icon.transform.SetParent(m_container, false);

				InitializeIcon(icon, m_currencies[i]);

				m_icons.Add(icon);
			}
		}

		if (reward.Currency == RewardsManifest.CurrencyType.MonsterShardRed ||
			reward.Currency == RewardsManifest.CurrencyType.MonsterShardBlue ||
			reward.Currency == RewardsManifest.CurrencyType.MonsterShardGreen ||
			reward.Currency == RewardsManifest.CurrencyType.MonsterShardYellow ||
			reward.Currency == RewardsManifest.CurrencyType.MonsterShardPurple)
		{
			TryCreateIcon(ref m_shardIcon);
			m_shardIcon.Resource = reward.SpriteResource;
			// m_iconPrefab also takes the reward sprite, because DoCarousel shows it in place of
			// the target once the spin ends.
			m_iconPrefab.Resource = reward.SpriteResource;
			m_targetIcon = m_shardIcon;
		}
		else
		{
			// Otherwise the shard slot is filler showing a random monster from the player's gacha
			// data, or is removed when there are none.
			var gacha = MelriLor.Core.Singleton<PlayerState>.Instance.Gacha;
			var monsters = gacha.Monsters;
			
			if (monsters != null && monsters.Count > 0)
			{
				TryCreateIcon(ref m_shardIcon);

				var monster = monsters[Random.Range(0, monsters.Count)];
				Definitions.MonsterDescription definition = monster.Monster;
				m_shardIcon.Resource = GameManifest.Instance.Monsters.GetMonster(definition.Identifier).ShardIcon;
			}
			else
			{
				Destroy(m_shardIcon);
				m_shardIcon = null;
			}
		}

		if (reward.Currency == RewardsManifest.CurrencyType.Artefact)
		{
			TryCreateIcon(ref m_artefactIcon);
			var artefactSpriteResource = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier(reward.Name);
			m_artefactIcon.Resource = artefactSpriteResource;
			m_iconPrefab.Resource = artefactSpriteResource;
			m_targetIcon = m_artefactIcon;
		}
		else
		{
			var gacha = MelriLor.Core.Singleton<PlayerState>.Instance.Gacha;
			var artefacts = gacha.Artefacts;
			
			if (artefacts != null && artefacts.Count > 0)
			{
				TryCreateIcon(ref m_artefactIcon);

				var artefact = artefacts[Random.Range(0, artefacts.Count)];

				var artefactSpriteResource = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier(artefact.Artefact.Identifier);
				m_artefactIcon.Resource = artefactSpriteResource;
			}
			else
			{
				Destroy(m_artefactIcon);
				m_artefactIcon = null;
			}
		}
		
		// Plain currency rewards are matched against m_currencies by index, which works because
		// m_icons was built in the same order.
		if (m_targetIcon == null)
		{
			for (int i = 0; i < m_icons.Count; ++i)
			{
				if (reward.Currency == m_currencies[i])
				{
					m_targetIcon = m_icons[i];
					InitializeIcon(m_iconPrefab, m_currencies[i]);
					break;
				}
			}

			if (m_targetIcon == null)
			{
				Debug.LogError(string.Format("Unexpected reward type: {0}; Please add it to the Carousel list.", reward.Currency));
				return;
			}
		}

		m_iconPrefab.gameObject.SetActive(false);

		m_visibleIcons = new List<SpriteResourceLoader>(m_icons);
		if (m_shardIcon != null)
		{
			m_visibleIcons.Add(m_shardIcon);
		}

		if (m_artefactIcon != null)
		{
			m_visibleIcons.Add(m_artefactIcon);
		}
		
		var rectTransform = GetComponent<RectTransform>();

		var width = rectTransform.rect.width;

		// Slot index just past the right half of the carousel, e.g. width 600 and gap 150 give
		// ceil(450/150) = 3 and a fixed offset of 450.
		var index = Mathf.CeilToInt((width * 0.5f + m_gap) / m_gap);

		m_fixedOffset = index * m_gap;
		m_carouselWidth = m_visibleIcons.Count * m_gap;

		ListHelpers.Shuffle(m_visibleIcons);

		// Swaps the target into that slot so at offset 0, with eight icons (strip width 1200), its
		// x is 3*150 % 1200 - 450 = 0, the center.
		var temp = m_visibleIcons[index];
		var targetIndex = m_visibleIcons.IndexOf(m_targetIcon);
		m_visibleIcons[index] = m_targetIcon;
		m_visibleIcons[targetIndex] = temp;

		// Spin distance in slots: whole strip lengths plus a random part, e.g. 3*8 +
		// Random.Range(0,8) with eight icons.
		m_offsetScale = m_startPageOffset * m_visibleIcons.Count;
		m_offsetScale += Random.Range(0, m_visibleIcons.Count);

		UpdatePosition(m_curve.Evaluate(0) * m_offsetScale);
	}

	//----------------------------------------------------------------------------------------------------
	private void UpdatePosition(float carouselOffset)
	{
		float invGap = 1f/m_gap;

		for (int i = 0; i < m_visibleIcons.Count; ++i)
		{
			var icon = m_visibleIcons[i];
			// Slot position is wrapped by the strip width and then shifted so slot
			// m_fixedOffset/m_gap sits at 0; the scale curve then reads the distance from the
			// center in slots.
			var x = ((carouselOffset + i)*m_gap) % m_carouselWidth - m_fixedOffset;

			icon.transform.localPosition = new Vector3(x, 0);

			var scale = m_scaleCurve.Evaluate(x * invGap);

			icon.transform.localScale = new Vector3(scale, scale, scale);
		}
	}

	//----------------------------------------------------------------------------------------------------
	public IEnumerator DoCarousel()
	{
		var startTime = Time.time;
		var endTime = startTime + m_duration;
		var invDuration = 1f/m_duration;

		while (Time.time < endTime)
		{
			var alpha = (Time.time - startTime) * invDuration;
			var carouselOffset = m_curve.Evaluate(alpha) * m_offsetScale;

			UpdatePosition(carouselOffset);

			yield return null;
		}

		// Ends exactly at offset 0, where the target sits in the center, whatever the curve
		// reached on the last frame.
		UpdatePosition(0);

		// The target is hidden and m_iconPrefab, which holds the reward sprite, is shown in its
		// place.
		m_targetIcon.gameObject.SetActive(false);
		m_iconPrefab.gameObject.SetActive(true);
	}
}
