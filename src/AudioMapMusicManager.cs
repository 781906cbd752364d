/*
 * Plays the map music event and sets its switch to a faction track chosen from the zone's
 * territory. SetupMusic starts the event through AudioMusicMaster, while CheckZone and
 * ResumeMapMusic set the switch. StopMapMusic stops the event and tells the master, so the next
 * start is not skipped. The last zone seen is kept in m_currentZone and reused whenever the music
 * starts or resumes.
 */
using MM;
using UnityEngine;
using Definitions;

public class AudioMapMusicManager : SceneSingleton<AudioMapMusicManager>
{
    [SerializeField]
    [Header("Intro before faction music starts")]
    private GameObject m_intro;

    [SerializeField]
    [Header("Faction Tracks")]
    private GameObject m_musicRed;
    [SerializeField]
    private GameObject m_musicBlue;
    [SerializeField]
    private GameObject m_musicGreen;
    [SerializeField]
    private GameObject m_musicLight;
    [SerializeField]
    private GameObject m_musicDark;

    private MapZoneDefinition m_currentZone;
    private AudioTriggerManager m_audioTriggerManager;
    private AudioTriggerIDs m_audioTriggerIDs;
    private AudioMusicMaster m_audioMusicMaster;

    /// <summary>
    /// These IDs are the names of the assigned objects, sent as switch states on the map music
    /// event.
    /// </summary>
    private string m_musicRedID { get { return m_musicRed.name; } }
    private string m_musicBlueID { get { return m_musicBlue.name; } }
    private string m_musicGreenID { get { return m_musicGreen.name; } }
    private string m_musicLightID { get { return m_musicLight.name; } }
    private string m_musicDarkID { get { return m_musicDark.name; } }
    private string m_musicIntroID { get { return m_intro.name; } }
    private string m_mapMusicEvent { get { return m_audioTriggerIDs.Music.MapMusicMasterID; } }

    private string GetZoneID(MapZoneDefinition zone)
    {
        string ret = string.Empty;

        // A territory outside these five returns string.Empty, which TransitionToZone still sends
        // on.
        switch (zone.TerritoryName)
        {
            case "THE_PACT":
                ret = m_musicRedID;
                break;
            case "THE_DIVISION":
                ret = m_musicBlueID;
                break;
            case "VIRIDIAN_CIRCLE":
                ret = m_musicGreenID;
                break;
            case "CAMBION":
                ret = m_musicLightID;
                break;
            case "OSI":
                ret = m_musicDarkID;
                break;
        }

        return ret;
    }

    private void Start()
    {
        m_audioTriggerManager = AudioTriggerManager.Instance;
        m_audioTriggerIDs = AudioTriggerIDs.Instance;
        m_audioMusicMaster = AudioMusicMaster.Instance;
    }

    public void SetupMusic(MapAreaDefinition map)
    {
        // The master call comes first and starts the event; the stored zone's switch is set after
        // it. On the first call m_currentZone is null, so the switch waits for the first
        // CheckZone.
        TransitionToMapMusic();

        if (m_currentZone != null)
        {
            TransitionToZone(m_mapMusicEvent, GetZoneID(m_currentZone));
        }
    }

    public void CheckZone(MapZoneDefinition zone)
    {
        // If zone has changed
        if (m_currentZone != zone)
        {
            // zone must not be null, since GetZoneID reads its TerritoryName. Passing the current
            // zone again sets nothing.
            TransitionToZone(m_mapMusicEvent, GetZoneID(zone));
            // Stored after the switch is set, and reused by SetupMusic and ResumeMapMusic.
            m_currentZone = zone;
        }
    }
    
    private void TransitionToMapMusic()
    {
        m_audioMusicMaster.TransitionMusic(m_audioMusicMaster.MapMusicID);
    }

    public void ResumeMapMusic()
    {
        // Called by AudioMusicMaster when it moves from gacha to map music. If no zone has been
        // recorded yet, it does nothing.
        if (m_currentZone != null)
        {
            TransitionToZone(m_mapMusicEvent, GetZoneID(m_currentZone));
        }
    }

    private void TransitionToZone(string musicEvent, string zoneID)
    {
        m_audioTriggerManager.TriggerMusicSwitch(musicEvent, zoneID);
    }

    public void StopMapMusic()
    {
        // Sets the switch to the intro before stopping, so the event holds the intro state the
        // next time it is triggered.
        TransitionToZone(m_mapMusicEvent, m_musicIntroID);
        m_audioTriggerManager.TriggerAudioStop(m_mapMusicEvent);
        // The master forgets the stopped map music, so the next SetupMusic starts it again.
        m_audioMusicMaster.MusicStopped(m_mapMusicEvent);
    }
}
