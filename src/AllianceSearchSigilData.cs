/*
 * A ScriptableObject asset that holds one sigil sprite per faction and returns the one matching a
 * faction type.
 */
using MM.Online;
using UnityEngine;

[CreateAssetMenu(menuName = "Sigil Data")]
public class AllianceSearchSigilData : ScriptableObject
{
	public Sprite redSigil;

	public Sprite blueSigil;

	public Sprite greenSigil;

	public Sprite lightSigil;

	public Sprite darkSigil;

	public Sprite GetImageForFaction(FactionType factionType)
	{
		switch (factionType)
		{
		case FactionType.Red:
			return redSigil;
		case FactionType.Blue:
			return blueSigil;
		case FactionType.Green:
			return greenSigil;
		case FactionType.Light:
			return lightSigil;
		case FactionType.Dark:
			return darkSigil;
		// Any faction value outside the five handled cases falls back to the red sigil.
		default:
			return redSigil;
		}
	}
}
