/*
 * Binds a UI toggle to one moment's recording preference. The stored value is loaded into the
 * toggle each time it is enabled, and OnToggle writes the toggle state back; nothing in this class
 * subscribes OnToggle.
 */
using MelriLor.Core;
using UnityEngine;

[RequireComponent( typeof( UnityEngine.UI.Toggle ) )]
public class ScreenRecorderToggle : MonoBehaviour
{
	[SerializeField] private ScreenRecorderSettings.Moment m_moment;

	private UnityEngine.UI.Toggle m_toggle;

	private void Awake()
	{
		m_toggle = GetComponent<UnityEngine.UI.Toggle>();
	}

	void OnEnable()
	{
        m_toggle.isOn = Singleton<PlatformServices>.Instance.ScreenRecorder.Settings[ m_moment ];
	}

	public void OnToggle()
	{
        Singleton<PlatformServices>.Instance.ScreenRecorder.Settings[ m_moment ] = m_toggle.isOn;
    }
}
