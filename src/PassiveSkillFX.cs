using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The callout that shows a passive skill's icon over the monster card that cast it.
/// </summary>
public class PassiveSkillFX : MonoBehaviour
{
	[SerializeField]
	private Image[] m_icons = new Image[0];
	[SerializeField]
	private Vector3 m_playerOffset = Vector3.zero;
	[SerializeField]
	private Vector3 m_opponentOffset = Vector3.zero;

	public void SetIcons(SpriteResource icon)
	{
		for (int i = 0; i < m_icons.Length; ++i)
		{
			m_icons[i].sprite = icon.Asset;
		}
	}

	public void ApplyOffset(bool player)
	{
		transform.localPosition = player ? m_playerOffset : m_opponentOffset;
	}
}
