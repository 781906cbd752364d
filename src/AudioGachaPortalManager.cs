/*
 * Switches audio mixer snapshots around the gacha portal: when the component starts it blends to
 * the portal snapshot over 2 seconds, and when it is disabled it blends to the finished snapshot
 * over 3 seconds.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioGachaPortalManager : MonoBehaviour
{
    [SerializeField]
    private AudioMixerSnapshot GachaPortalSnapshot;
    [SerializeField]
    private AudioMixerSnapshot GachaPortalFinishedSnapshot;

    private float m_transitionStartTime = 2f;
    private float m_transitionFinishTime = 3f;

    // Use this for initialization
    public void Start()
    {
        EnterGachaPortal();
    }

    private void OnDisable()
    {
        ExitGachaPortal();
    }

    public void EnterGachaPortal()
    {
        GachaPortalSnapshot.TransitionTo(m_transitionStartTime);
    }

    public void ExitGachaPortal()
    {
        GachaPortalFinishedSnapshot.TransitionTo(m_transitionFinishTime);
    }
}
