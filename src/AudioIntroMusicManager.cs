/*
 * Starts the intro music once on Start through AudioMusicMaster, which stops the other music
 * events first.
 */
using UnityEngine;
using UnityEngine.Audio;
using MM;

public class AudioIntroMusicManager : MonoBehaviour
{

    private AudioTriggerIDs m_audioTriggerIDs;
    private AudioMusicMaster m_audioMusicMaster;

    private void Start()
    {
        m_audioTriggerIDs = AudioTriggerIDs.Instance;
        m_audioMusicMaster = AudioMusicMaster.Instance;

        TransitionToMusic();
    }

    private void TransitionToMusic()
    {
        m_audioMusicMaster.TransitionMusic(m_audioMusicMaster.IntroNUFID);
    }
}
