/*
 * On Awake, loads the banner sprite for the faction set in the inspector into the attached sprite
 * loader.
 */
using MM.Online;
using UnityEngine;

namespace CreateAlliance
{
	public class ElementalFactionBanner : MonoBehaviour
	{
		[SerializeField]
		private FactionType m_faction;

		[SerializeField]
		private SpriteResourceLoader m_sprite;

		private void Awake()
		{
			m_sprite.Resource = GameManifest.Instance.GenericGraphicsManifest.GetFactionBannerSprite(m_faction);
		}
	}
}
