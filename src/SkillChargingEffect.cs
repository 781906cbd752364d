/*
 * Flies a trail from a gem to a target transform, turning to face along its curved path. Unity
 * runs Awake before OnEnable, so m_trail exists when the property block is fetched. Play picks the
 * tip sprite and trail texture by the gem's element and moves along a quadratic Bezier over a
 * randomised time. It then waits that time again, stops the sound and destroys itself.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;

public class SkillChargingEffect : MonoBehaviour
{
	[SerializeField]
	SpriteRenderer	m_tipRenderer = null;	
	
	[SerializeField]
	[Header("Parameters")]
	Vector3 m_controlPoint = Vector3.zero;
	
	[SerializeField]
	bool		m_randomX = false;

	[SerializeField]
	bool		m_randomY = false;

	[SerializeField]
	bool		m_randomZ = false;

	[SerializeField]
	AnimationCurve m_movement = null;

	[SerializeField]
	float m_time = 0.0f;
	
	[SerializeField]
	float m_speedVariance = 0.0f;

	MaterialPropertyBlock materialProperties;

	Camera m_camera;
	TrailRenderer m_trail;

	/// <summary>
	/// Both lists are indexed by Element.Type, so they need an entry for each element that can
	/// reach Play.
	/// </summary>
	[Header("Element Textures")]
	[SerializeField]
	List<Texture> m_elementTrails = new List<Texture>();

	[SerializeField]
	List<Sprite> m_elementTips = new List<Sprite>();

	void Awake()
	{
		m_camera = Camera.main;
		m_trail = GetComponent<TrailRenderer>();
		// The trail copies the tip sprite's sorting layer and order, so both draw at the same
		// sorting position.
		m_trail.sortingLayerID = m_tipRenderer.sortingLayerID;
		m_trail.sortingLayerName = m_tipRenderer.sortingLayerName;
		m_trail.sortingOrder = m_tipRenderer.sortingOrder;
	}

	void OnEnable() 
	{
		materialProperties = new MaterialPropertyBlock();
		// Starting from the trail's current block keeps properties already set on it when _MainTex
		// is added.
		m_trail.GetPropertyBlock(materialProperties);
	}

	public IEnumerator Play(Transform target, Gem gem)
	{
		Fabric.EventManager.Instance.PostEvent("gem_charge", Fabric.EventAction.PlaySound, null, gameObject);
		transform.position = gem.transform.position;
		transform.rotation = gem.transform.rotation;
		m_tipRenderer.sprite = m_elementTips[((int)gem.Element.Identifier)];

		TrailRenderer trailRenderer = GetComponent<TrailRenderer>();
		if(trailRenderer)
		{
			materialProperties.SetTexture("_MainTex", m_elementTrails[((int)gem.Element.Identifier)]);
			trailRenderer.SetPropertyBlock(materialProperties);
		}

		float t = 0.0f;
		Vector3 start = transform.position;
		Vector3 end = target.position;
		Rect boardBounds = SceneSingleton<Board>.Instance.GetBoardBounds();
		float randomX = UnityEngine.Random.Range(boardBounds.min.x, boardBounds.max.x);
		float randomY = UnityEngine.Random.Range(boardBounds.min.y, boardBounds.max.y);
		float randomZ = UnityEngine.Random.Range(0.0f, m_controlPoint.z);
		Vector3 controlPoint = new Vector3(m_randomX ? randomX : m_controlPoint.x, m_randomY ? randomY : m_controlPoint.y, m_randomZ ? randomZ : m_controlPoint.z);
		// A time of 0.5 with a variance of 0.2 gives 0.4 to 0.6 seconds, which is also used as the
		// trail's time.
		float randomTime = m_time + UnityEngine.Random.Range(-m_time * m_speedVariance, m_time * m_speedVariance);
		m_trail.time = randomTime;
		while(t < 1.0f)
		{
			t += Time.deltaTime / randomTime;
			float tt = m_movement.Evaluate(t);
			transform.position = BezierHelper.CalculateBezierPoint(start, controlPoint, end, tt);
			Vector3 direction = BezierHelper.GetDirection(start, controlPoint, end, tt);
			// Faces along the curve's direction, with up pointing back toward the camera.
			transform.LookAt(transform.position + direction, -m_camera.transform.forward);
			yield return null;
		}

		// The extra wait equals the trail's time, so the trail has that long to fade before the
		// object is destroyed.
		yield return new WaitForSeconds(randomTime);
		Fabric.EventManager.Instance.PostEvent("gem_charge", Fabric.EventAction.StopSound, null, gameObject); 
		Destroy(gameObject);
	}
}
