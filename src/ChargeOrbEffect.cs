/*
 * An orb visual that takes an element's colours and restarts its trail with a lifetime equal to
 * the flight time it is given.
 */
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;

public class ChargeOrbEffect : MonoBehaviour
{
	[SerializeField]
	ParticleSystem m_particle = null;

	[SerializeField]
	SmoothTrail m_trail = null;

	[SerializeField]
	ElementalColouring m_coloring = null;

	public void Populate(Element element)
	{
		if(m_coloring != null)
		{
			m_coloring.CurrentElement = element.Identifier;
		}

		m_particle.startColor = element.Colour;
	}

	public void ShowTrail(float time)
	{
		// Clearing first drops any trail points left from an earlier flight.
		m_trail.ClearSystem(true);
		m_trail.TrailData.Lifetime = time;
	}
}
