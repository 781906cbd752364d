using UnityEngine;
using UnityEngine.UI;
using MM.Online;


/// <summary>
/// Response to populating screens with alliance banner data.
/// </summary>
public class AllianceBannerPopulator : MonoBehaviour
{
	public ElementalColouring ElementalColouring;
	public SpriteResourceLoader Banner;

	public Text AllianceNameText;
	public Text AllianceLvlText;

	/// <summary>
	/// Populate the banner with the passed in Alliance data.
	/// </summary>
	public void Populate(FactionType factionType, string Name, int level)
	{
		// FactionMappings is indexed by the faction's int value, so a faction outside its range
		// throws.
		ElementalColouring.CurrentElement = AllianceHUBScreen.FactionMappings[(int)factionType];
		Banner.Resource = GameManifest.Instance.GenericGraphicsManifest.GetFactionBannerSprite(factionType);
		
		AllianceNameText.text = Name;
		AllianceLvlText.text = level.ToString();
	}

}
