/*
 * Bomb explosion effect that tints its optional light with the gem's element colour; its
 * PlayEffect does nothing.
 */
using UnityEngine;
using Blocks;

public class PowerGemBombExplosion : PowerGemLaunchEffect {

	[SerializeField]
	private Light m_fxLight;

	public override PowerGemLaunchEffect Construct(PowerGem gem, MatchBounds bounds) {
		base.Construct(gem, bounds);

		if (m_fxLight) {
			m_fxLight.color = gem.Gem.Element.Colour;
		}

		return this;
	}

	public override void PlayEffect() {
	}
}
