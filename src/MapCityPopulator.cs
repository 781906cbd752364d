using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The city on the map: builds its zones from the city's map prefab and populates them in order,
/// owns the map camera, focuses a clicked node and offers the next city once the last node has been
/// played.
/// </summary>
public class MapCityPopulator : MonoBehaviour
{
	[Serializable]
	public class FactionElement
	{
		public string Name;
		public Element.Type Element;
	}

	[SerializeField] private List<MapZonePopulator> m_zones;
	[SerializeField] private List<FactionElement> m_factionElements;
	[SerializeField] private Camera m_camera;
	[SerializeField] private MapCameraController m_cameraController;
	[SerializeField] private GameObject m_travelPopup;

	private MapCity m_city;
	private bool m_showIntro;
	private MapNodeView m_focused;

	public List<FactionElement> FactionElements { get { return m_factionElements; } }
	public Camera Camera { get { return m_camera; } }

	public IEnumerator Populate(MapCity city, bool showIntro)
	{
		m_city = city;
		m_showIntro = showIntro;
		m_focused = null;

		for (int i = 0; i < m_zones.Count; ++i)
		{
			Destroy(m_zones[i].gameObject);
		}
		m_zones.Clear();
		foreach (MapZonePopulator region in city.CityResource.Asset.Regions)
		{
			m_zones.Add(Instantiate(region, transform, false));
		}

		int count = Mathf.Min(m_zones.Count, city.Regions.Count);
		for (int i = 0; i < count; ++i)
		{
			MapRegion previousRegion = i > 0 ? city.Regions[i - 1] : null;
			MapZonePopulator nextZone = i < count - 1 ? m_zones[i + 1] : null;
			yield return m_zones[i].Populate(city.Regions[i], previousRegion, nextZone, this);
		}
	}

	/// <summary>
	/// Bounds the camera to the zones and brings the current node into view; with the intro the
	/// camera starts at the first zone and scrolls there.
	/// </summary>
	public void SetCamera()
	{
		if (m_cameraController == null || m_zones.Count == 0)
		{
			return;
		}

		m_cameraController.Camera = m_camera;
		Bounds bounds = m_zones[0].Bounds;
		for (int i = 1; i < m_zones.Count; ++i)
		{
			bounds.Encapsulate(m_zones[i].Bounds);
		}
		m_cameraController.Bounds = bounds;

		MapNodePopulator current = m_city != null ? FindPopulator(m_city.CurrentNode) : null;
		if (current == null)
		{
			return;
		}

		if (m_showIntro)
		{
			m_cameraController.LookAt = m_zones[0].Bounds.center;
			m_cameraController.ScrollTo(current.transform);
		}
		else
		{
			m_cameraController.LookAt = current.transform.position;
		}
	}

	public void ShowTravelPopup()
	{
		if (m_travelPopup != null)
		{
			m_travelPopup.SetActive(true);
		}
	}

	public void HideTravelPopup()
	{
		if (m_travelPopup != null)
		{
			m_travelPopup.SetActive(false);
		}
	}

	/// <summary>
	/// The last zone carries the next-city button: shown once the city's last node is played,
	/// and usable only when the city has the stars the next city asks for.
	/// </summary>
	public void UpdateNextCityState()
	{
		if (m_city == null || m_zones.Count == 0)
		{
			return;
		}

		MapZonePopulator last = m_zones[Mathf.Min(m_zones.Count, m_city.Regions.Count) - 1];
		bool show = m_city.NextCity != null && m_city.CanProceedToNextCity;
		if (last.NextCityContainer != null)
		{
			last.NextCityContainer.gameObject.SetActive(show);
		}

		if (show && last.NextCityButton != null)
		{
			last.NextCityButton.ButtonState = m_city.Unlocked ? ButtonType.CTA : ButtonType.Inactive;
			last.NextCityButton.Button.interactable = m_city.Unlocked;
			last.NextCityButton.Button.onClick.RemoveListener(OnNextCityClicked);
			last.NextCityButton.Button.onClick.AddListener(OnNextCityClicked);
			if (last.NextCityButtonText != null)
			{
				last.NextCityButtonText.SetText(m_city.NextCity.LocalizedName);
			}
		}
	}

	public void OnMapNodeClicked(MapNode node)
	{
		MapNodePopulator populator = FindPopulator(node);
		if (populator == null)
		{
			return;
		}

		if (m_focused != null && m_focused != populator.View)
		{
			m_focused.NodeDefocus();
		}
		m_focused = populator.View;
		m_focused.NodeFocus();

		if (m_cameraController != null)
		{
			m_cameraController.ScrollTo(populator.transform);
		}
	}

	private void OnNextCityClicked()
	{
		WindowFlow.Instance.Trigger("Travel");
	}

	private MapNodePopulator FindPopulator(MapNode node)
	{
		for (int i = 0; node != null && i < m_zones.Count; ++i)
		{
			MapNodePopulator populator = m_zones[i].Nodes.Find(n => n.Node == node);
			if (populator != null)
			{
				return populator;
			}
		}

		return null;
	}
}
