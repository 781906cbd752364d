/*
 * Starts the post-game music once on Start through AudioMusicMaster. The master stops the other
 * events first and skips the call if post-game music already plays.
 */
using UnityEngine;

public class AudioPostGameMusicManager : MonoBehaviour
{
    private AudioTriggerManager m_audioTriggerManager;
    private AudioTriggerIDs m_audioTriggerIDs;
    private AudioMusicMaster m_audioMusicMaster;

    private void Start()
    {
        m_audioTriggerManager = AudioTriggerManager.Instance;
        m_audioTriggerIDs = AudioTriggerIDs.Instance;
        m_audioMusicMaster = AudioMusicMaster.Instance;

        StartPostGameMusic();
    }

    private void StartPostGameMusic() 
    {
        m_audioMusicMaster.TransitionMusic(m_audioMusicMaster.PostGameMusicID);
    }
}
