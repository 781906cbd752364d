/*
 * Keeps one music event playing at a time out of the map, gacha, battle, post-game and intro
 * events, and records its ID in m_currentState. TransitionMusic stops the others, starts the
 * target and records it. MusicStopped clears the record when an event is stopped elsewhere, so the
 * same-state check does not block a restart.
 */
using MM;
using System.Linq;
using UnityEngine;

public class AudioMusicMaster : SceneSingleton<AudioMusicMaster>
{
    private string m_currentState;
    public string CurrentState { get { return m_currentState; } }
    private string m_musicEvent;
    private AudioTriggerManager m_audioTriggerManager;
    private AudioTriggerIDs m_audioTriggerIDs;

    /// <summary>
    /// The IDs are read from AudioTriggerIDs on each access, so they work only after Start has
    /// stored m_audioTriggerIDs.
    /// </summary>
    public string MapMusicID { get { return m_audioTriggerIDs.Music.MapMusicMasterID; } }
    public string GachaMusicID { get { return m_audioTriggerIDs.Music.GachaMasterID; } }
    public string BattleMusicID { get { return m_audioTriggerIDs.Music.MapBattleMasterID; } }
    public string PostGameMusicID { get { return m_audioTriggerIDs.Music.PostGameMasterID; } }
    
    public string IntroNUFID { get { return m_audioTriggerIDs.Music.IntroNUFMasterID; } }

    private void Start()
    {
        m_audioTriggerIDs = AudioTriggerIDs.Instance;
        m_audioTriggerManager = AudioTriggerManager.Instance;
        m_musicEvent = m_audioTriggerIDs.Music.MasterID;
    }

    public void TransitionMusic(string to, string transition = null)
    {
        Log.DebugRed("Master Music: Transition to > " + to);

        // m_currentState starts null, so the first call always starts its event. A repeated call
        // returns before its stinger as well.
        if (m_currentState == to)
        {
            return;     // Guard from same state
        }

        if (transition != null)
        {
            m_audioTriggerManager.TriggerAudio(transition);
        }

        // The target is left out of the stop calls, and the other events stop before it is
        // triggered.
        StopMusic(to);

        m_audioTriggerManager.TriggerAudio(to);

        // Read before m_currentState changes. Leaving gacha for map music reapplies the stored
        // zone switch through AudioMapMusicManager.
        if (m_currentState == GachaMusicID && to == MapMusicID)
        {
            AudioMapMusicManager.Instance.ResumeMapMusic();
        }

        m_currentState = to;
    }

    /// <summary>
    /// Called when a music event is stopped outside TransitionMusic, so asking for it again restarts it.
    /// </summary>
    public void MusicStopped(string stopped)
    {
        if (m_currentState == stopped)
        {
            m_currentState = null;
        }
    }

    /// <summary>
    /// Sends a stop for each of the five events except the one passed in.
    /// </summary>
    private void StopMusic(string ignore = "")
    {
        if (ignore != MapMusicID)
        {
            m_audioTriggerManager.TriggerAudioStop(MapMusicID);
        }
        if (ignore != GachaMusicID)
        {
            m_audioTriggerManager.TriggerAudioStop(GachaMusicID);
        }
        if (ignore != PostGameMusicID)
        {
            m_audioTriggerManager.TriggerAudioStop(PostGameMusicID);
        }
        if (ignore != BattleMusicID)
        {
            m_audioTriggerManager.TriggerAudioStop(BattleMusicID);
        }
        if (ignore != IntroNUFID)
        {
            m_audioTriggerManager.TriggerAudioStop(IntroNUFID);
        }
    }
}
