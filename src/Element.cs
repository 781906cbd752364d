/*
 * A serialisable element definition with display colours and a table of damage multipliers against
 * other element types; only Identifier decides equality.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Element : IEquatable<Element>
{
	public enum Type
	{
		Fire = 0,
		Water,
		Earth,
		Light,
		Dark,
		/// <summary>
		/// Not a real element: it equals the number of real types, 5, which matches the five-slot
		/// arrays indexed by Identifier in the charge effects.
		/// </summary>
		Count
	};
	
	[Tooltip("Main colour for the element")]
	public Color Colour;
	
	[Tooltip("Secondary colour, not being used yet")]
	public Color SecondaryColour;

	[Tooltip("Tertiary colour, not being used yet")]
	public Color TertiaryColour;

	[Tooltip("Colour for when the monster is dead")]
	public Color DeadColour;

	[Tooltip("Glow colour for gems")]
	public Color GlowColour;

	[Tooltip("Particle colour when monster is captured")]
	public Color BrighterColour;

	[Tooltip("Particle colour when monster is captured")]
	public Color ParticleColour;

	public Type Identifier;
	
	[Serializable]
	public struct ElementMultiplier
	{
		public Type	Type;
		public float	Multiplier;
	}

	public List<ElementMultiplier> ElementMultipliers;

	public bool Beats(Element other)
	{
		// Entries are scanned in order and any entry for the other element's type above 1 returns
		// true, so a multiplier of exactly 1 does not count.
		foreach(var val in ElementMultipliers)
		{
			if(other.Identifier == val.Type && val.Multiplier > 1.0f)
				return true;
		}

		return false;
	}

	public float Multiplier(Element other)
	{
		foreach(var val in ElementMultipliers)
		{
			// The first matching entry wins; if there is no entry, the neutral 1.0 is returned.
			if(other.Identifier == val.Type)
				return val.Multiplier;
		}

		return 1.0f;
	}

	public bool Equals(Element other)
	{
		return this.Identifier == other.Identifier;
	}
}
