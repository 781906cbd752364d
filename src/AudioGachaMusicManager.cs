/*
 * Switches the master music to the gacha event and later back to whatever played before it,
 * falling back to map music. PlayerGachaMusic records the previous state and TransitionMusicBack
 * reads it, so they are called in that order.
 */
using UnityEngine;

public class AudioGachaMusicManager : MonoBehaviour
{
    private AudioTriggerManager m_audioTriggerManager;
    private AudioTriggerIDs m_audioTriggerIDs;
    private AudioMusicMaster m_audioMusicMaster;

    private string m_previousState;

    private string m_gachaMusicTrigger = string.Empty;
    private string m_mapMusicTrigger = string.Empty;
    private string m_postGameMusicTrigger = string.Empty;

    public void Awake()
    {
        m_audioTriggerManager = AudioTriggerManager.Instance;
        m_audioTriggerIDs = AudioTriggerIDs.Instance;
        m_audioMusicMaster = AudioMusicMaster.Instance;

        m_gachaMusicTrigger = m_audioTriggerIDs.Music.GachaMasterID;
        m_mapMusicTrigger = m_audioTriggerIDs.Music.MapMusicMasterID;
        m_postGameMusicTrigger = m_audioTriggerIDs.Music.PostGameMasterID;
    }

    public void TransitionMusicBack()
    {
        // Example: battle music, then gacha, then back resumes battle. With nothing recorded the
        // map music plays, and the master restores the zone switch because it is leaving gacha.
        if (m_previousState == null || m_previousState == m_audioMusicMaster.GachaMusicID)
        {
            m_audioMusicMaster.TransitionMusic(m_audioMusicMaster.MapMusicID);
        }
        else
        {
            m_audioMusicMaster.TransitionMusic(m_previousState);
        }
    }

    public void PlayerGachaMusic()
    {
        // Skipped while gacha already plays, so a second call keeps the earlier state rather than
        // recording gacha.
        if (m_audioMusicMaster.CurrentState != m_audioMusicMaster.GachaMusicID)
        {
            m_previousState = m_audioMusicMaster.CurrentState;
        }

        m_audioMusicMaster.TransitionMusic(m_audioMusicMaster.GachaMusicID);
    }

    private void OnEnable()
    {

    }

    private void OnDisable()
    {
    }
}
