/*
 * Posts named audio events to the Fabric event manager for the rest of the game. Each play or stop
 * call needs the event manager cached in Start and checks that the name is in its event list;
 * otherwise it logs a debug message and does nothing. Sounds without a GameObject are posted on
 * this manager's own object, and the overloads that take one post on that object. Monster voices
 * are checked as a whole set before any of them plays.
 */
using UnityEngine;
using MelriLor.Core;

public class AudioTriggerManager : SceneSingleton<AudioTriggerManager>
{
    private Fabric.EventManager m_eventManager;

	public void TriggerAudio (string triggerID)
	{
		TriggerSound (triggerID);
	}

	public void TriggerAudioStop(string triggerID)
	{
		StopSound(triggerID);
	}

	public void TriggerAudio (string triggerID, GameObject go)
	{
		TriggerSound(triggerID, go);
	}

    /// <summary>
    /// Builds the name from its parts: type CTA with input Up gives UI/Button/CTA_Up, matching the
    /// UIButtons table.
    /// </summary>
    public void TriggerButton(string buttonType, string buttonInput)
    {
        string triggerID = string.Format("UI/Button/{0}_{1}", buttonType, buttonInput);
        TriggerSound(triggerID);
    }

    /// <summary>
    /// Sets a switch on a music event instead of playing it. Unlike the sound calls, it doesn't
    /// check the event list.
    /// </summary>
    public void TriggerMusicSwitch(string musicEventName, string switchTo)
    {
        if (m_eventManager == null)
        {
            return;
        }

        m_eventManager.PostEvent(musicEventName, Fabric.EventAction.SetSwitch, switchTo, this.gameObject);
    }

    /// <summary>
    /// Checks every ID first and logs each missing one. Nothing plays unless all of them exist, so
    /// a monster never gets a partial voice set.
    /// </summary>
    public void TriggerMonsterVoice(string[] voiceTriggers, GameObject go = null)
    {
        if (m_eventManager == null)
        {
            return;
        }

        var list = m_eventManager._eventList;
        var canTrigger = true;
        for (int i = 0; i < voiceTriggers.Length; i++)
        {
            if (!list.Contains(voiceTriggers[i]))
            {
                Log.Debug(string.Format("Missing a monster voice trigger: {0}", voiceTriggers[i]));
                canTrigger = false;
            }
        }

        if (!canTrigger)
        {
            return;
        }

        for (int i = 0; i < voiceTriggers.Length; i++)
        {
            Log.Debug(string.Format("Triggering: {0}", voiceTriggers[i]));
            if (go != null)
            {
                TriggerSound(voiceTriggers[i], go);
            }
            else
            {
                TriggerSound(voiceTriggers[i]);
            }
        }
    }

	/// <summary>
	/// Calls made before this Start has run find m_eventManager null and are ignored.
	/// </summary>
	void Start()
	{
        m_eventManager = Fabric.EventManager.Instance;
	}

	private void TriggerSound(string triggerID)
	{
        if (m_eventManager == null)
        {
            return;
        }

        if (m_eventManager._eventList.Contains(triggerID))
        {
            m_eventManager.PostEvent(triggerID, Fabric.EventAction.PlaySound, null, this.gameObject);
        }
        else
        {
            Log.Debug(string.Format("No Audio Event Exists For {0}", triggerID));
        }
	}

	private void TriggerSound(string triggerID, GameObject go)
	{
		if (m_eventManager == null)
		{
			return;
		}

        if (m_eventManager._eventList.Contains(triggerID))
        {
            m_eventManager.PostEvent(triggerID, Fabric.EventAction.PlaySound, null, go);
        }
        else
        {
            Log.Debug(string.Format("No Audio Event Exists For {0}", triggerID));
        }
    }

    private void StopSound(string triggerID)
    {
        if (m_eventManager == null)
        {
            return;
        }

        if (m_eventManager._eventList.Contains(triggerID))
        {
            m_eventManager.PostEvent(triggerID, Fabric.EventAction.StopSound, null, this.gameObject);
        }
        else
        {
            Log.Debug(string.Format("No Audio Event Exists For {0}", triggerID));
        }
    }
}
