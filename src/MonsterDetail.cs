/*
 * Fills text fields with a monster definition's name, class and subtype, tints the subtype with
 * the element colour, and lights star images for a level.
 */
using System.Collections.Generic;
using Definitions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays the name, type, class and level of a monster
/// </summary>
public class MonsterDetail : MonoBehaviour
{
	public Text MonsterName;
	public Text MonsterType;
	public Text MonsterClass;
	public Text MonsterLevel;

	public List<Image> Stars;
	public Color ColourStarOff;
	public Color ColourStarOn;

	private MonsterDefinition m_monsterDefinition;

	public void Init(MonsterDefinition monsterDefinition)
	{
		m_monsterDefinition = monsterDefinition;

		MonsterName.text = m_monsterDefinition.Description.Name;
		MonsterClass.text = string.Format("Class: {0}", m_monsterDefinition.Description.TypeIdentifier);

		MonsterType.text = string.Format("{0}", m_monsterDefinition.Description.SubtypeIdentifier);
		MonsterType.color = m_monsterDefinition.Element.Colour;

		// Always starts at level 1, so only the first star is lit.
		SetupLevel(1);
	}

	private void SetupLevel(int level)
	{
		MonsterLevel.text = level.ToString();
		// The loop is fixed at seven, so Stars needs at least seven entries. Level 3 lights
		// indexes 0 to 2.
		for(int i = 0; i < 7; i++)
		{
			var star = Stars[i];
			if (i < level)
			{
				star.color = ColourStarOn;
			}
			else
			{
				star.color = ColourStarOff;
			}
		}
	}
}
