/*
 * Line explosion effect. Construct tints the light by element and picks the line and cap textures
 * for that element. PlayEffect spawns an overflow piece at each board edge the line reaches, then
 * hands the match size to the animator as LineSize. The left and right halves of the line and of
 * the caps get the same texture.
 */
using UnityEngine;
using System.Collections.Generic;
using Blocks;

public class PowerGemLineExplosion : PowerGemLaunchEffect {

	[SerializeField]
	private GameObject m_lineBaseLeft;

	[SerializeField]
	private GameObject m_lineBaseRight;

	[SerializeField]
	private GameObject m_capLeft;

	[SerializeField]
	private GameObject m_capRight;

	[SerializeField]
	private Light m_fxLight;

	[SerializeField]
	private GameObject m_overflowEffect;

	public override PowerGemLaunchEffect Construct(PowerGem gem, MatchBounds bounds) {
		base.Construct(gem, bounds);

		if (m_fxLight) {
			m_fxLight.color = gem.Gem.Element.Colour;
		}

		UpdateBaseTexture();
		UpdateCapTexture();
		return this;
	}

	public override void PlayEffect() {
		CreateOverflowEffects();

		Animator anim = GetComponent<Animator>();
		anim.SetInteger("LineSize", m_size);
	}

	/// <summary>
	/// Both texture lists are indexed by the element enum value, so each needs an entry for every
	/// element type, in enum order.
	/// </summary>
	[SerializeField]
	private List<Texture> m_LineExplosionTextures = new List<Texture>();

	[SerializeField]
	private List<Texture> m_LineExplosionCapTextures = new List<Texture>();

	private void UpdateBaseTexture() {
		Texture texture = m_LineExplosionTextures[(int)m_element];
		UpdateMaterialProperty(texture, m_lineBaseLeft);
		UpdateMaterialProperty(texture, m_lineBaseRight);
	}

	private void UpdateCapTexture() {
		Texture texture = m_LineExplosionCapTextures[(int)m_element];
		UpdateMaterialProperty(texture, m_capLeft);
		UpdateMaterialProperty(texture, m_capRight);
	}

	private void UpdateMaterialProperty(Texture texture, GameObject gameObject) {
		MaterialProperties props = gameObject.GetComponent<MaterialProperties>();
		if (props != null) {
			MaterialProperties.MaterialProperty prop = new MaterialProperties.MaterialProperty(m_textureOverride, texture);
			props.AddProperty(prop);
			props.UpdateProperties();
		}
	}

	private void CreateOverflowEffects() {
		// The overflow prefab is unrotated at the left edge. For the other edges it is turned
		// about Z: 180 for right, -90 for top and 90 for bottom.
		if (m_reach.Top) {
			Vector3 location = SnapToVerticalFXBounds(transform.position, top: true);
			InstantiateOverflowEffect(location, Quaternion.Euler(0, 0, -90));
		}

		if (m_reach.Bottom) {
			Vector3 location = SnapToVerticalFXBounds(transform.position, top: false);
			InstantiateOverflowEffect(location, Quaternion.Euler(0, 0, 90));
		}

		if (m_reach.Left) {
			Vector3 location = SnapToHorizontalFXBounds(transform.position, left: true);
			InstantiateOverflowEffect(location, Quaternion.identity);
		}

		if (m_reach.Right) {
			Vector3 location = SnapToHorizontalFXBounds(transform.position, left: false);
			InstantiateOverflowEffect(location, Quaternion.Euler(0, 0, 180));
		}
	}

	private void InstantiateOverflowEffect(Vector3 position, Quaternion rotation) {
		// The piece is spawned at the snapped world position, then parented with that world
		// position kept. It stays on the mask edge and moves with this effect.
		GameObject overflowEffect = Instantiate(m_overflowEffect, position, rotation) as GameObject;
		overflowEffect.transform.SetParent(this.transform, true);

		PowerGemLineOverflow effect = overflowEffect.GetComponent<PowerGemLineOverflow>();
		// Passing the element makes the overflow's texture match this line.
		effect.SetElement(m_element);

		Animator animator = overflowEffect.GetComponent<Animator>();
		animator.Play(0);
	}
}
