using UnityEngine;

/// <summary>
/// Creates the shared uber button prefab under this object the first time it is asked for, so the
/// owner can set it up; later calls hand back the same button.
/// </summary>
public class ButtonUberPopulator : MonoBehaviour
{
	[SerializeField]
	private GameObject m_buttonPrefab;

	private GameObject m_button;

	public GameObject Create()
	{
		if (m_button == null && m_buttonPrefab != null)
		{
			m_button = Instantiate(m_buttonPrefab, transform, false);
		}

		return m_button;
	}
}
