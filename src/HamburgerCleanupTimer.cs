/*
 * Shows a countdown to the map's soonest cleanup and switches the animator to a ready state when
 * it finishes. City, node and city-entered events all re-run Populate, which reads the soonest
 * cleanup time and the ready list and sets the animator bools. It restarts the countdown coroutine
 * only when a timer exists and nothing is ready yet. When the countdown ends, the coroutine waits
 * for the server clock to pass the cleanup time, then refreshes the collect button handler.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using MelriLor.Core;
using MM.Online;

public class HamburgerCleanupTimer : MonoBehaviour {
	[SerializeField] private Animator m_animator;
	[SerializeField] private Text m_timerText;
	[SerializeField] private Text m_collectTimer;
	[SerializeField] private HamburgerCleanupCollect m_cleanUpButtonHandler;

    private PlayerState m_state;
	private DateTime m_nextCleanupReady;
	int m_lastVisualSeconds;


    void OnEnable() {
        m_state = Singleton<PlayerState>.Instance; //NB: our mapstate is always base:: signals, so we can use this always. if we had a window with its own state gameobject, we'd need a different version of signals

		PlayerStateMapBase.MapCityUpdated += OnMapCityUpdated;
		PlayerStateMapBase.MapNodeUpdated += OnMapNodeUpdated;
		MapManager.CityEntered += OnCityEntered;

		OnMapCityUpdated(m_state.Map.City);
	}

	void OnDisable() {
		PlayerStateMapBase.MapCityUpdated -= OnMapCityUpdated;
		PlayerStateMapBase.MapNodeUpdated -= OnMapNodeUpdated;
		MapManager.CityEntered -= OnCityEntered;

        m_state = null;
	}

	private void Populate(MapCity city) {
		//Don't update the button if we're not actually on this map
		if (m_state.ActiveMap != m_state.Map) {
			return;
		}

		long soonestServerCleanupTime = Singleton<PlayerState>.Instance.Map.SoonestCleanup;
		bool cleanupReady = Singleton<PlayerState>.Instance.Map.ReadyCleanups.Count > 0;
        // A SoonestCleanup of zero or less means no cleanup is running, and the default DateTime
        // is stored as the target.
        bool hasTimer = soonestServerCleanupTime > 0;

        m_nextCleanupReady = hasTimer ? MelriLor.FenbeLio.Helpers.EpochTimeToUTCTime(soonestServerCleanupTime) : new DateTime();
		m_lastVisualSeconds = -1;

        m_animator.SetBool("Cleaning", hasTimer); 
        m_animator.SetBool("CleanupReady", cleanupReady);
        m_collectTimer.gameObject.SetActive(hasTimer);

		//if already ready, no timer present, no point in iterating
	    if (!cleanupReady && hasTimer) {  
            // Stopping first leaves only one countdown running across repeated updates.
            StopAllCoroutines();
            StartCoroutine(RunTimer());
        }
    }

    void OnMapCityUpdated(MapCity city)
	{
		Populate(city);
    }

	void OnMapNodeUpdated(MapNode node)
	{
		Populate(m_state.Map.City);
    }

	void OnCityEntered(MapCity city)
	{
		Populate(city);
	}

	private IEnumerator RunTimer()
	{
		var currentTime = Services.TimeService;

		TimeSpan remainingTime = m_nextCleanupReady.Subtract(currentTime.ComputedCurrentServerTime);

		// The server-time remainder becomes a deadline on the unscaled real-time clock, so time
		// scale does not affect the countdown.
		float currTime = Time.realtimeSinceStartup;
		float endTime = currTime + (float)remainingTime.TotalSeconds;

		float secondsRemaining = endTime - currTime;

		do
		{
			string timerText = TimeFormatExtensions.ToReadableString(TimeSpan.FromSeconds(secondsRemaining), true, 2);
			m_timerText.text = timerText;
			m_collectTimer.text = timerText; 

			float timer = endTime - currTime;
			// Waits one frame at a time until the whole-second part changes, so the text is
			// rebuilt once per second; for example, 5.4 seconds left shows at once, then again
			// when under 5.
			while ((int)secondsRemaining == (int)timer)
			{
				yield return null;
				currTime = Time.realtimeSinceStartup;
				timer = endTime - currTime;
            }
			secondsRemaining = timer;
		} while ((int)secondsRemaining > 0);

		long cleanupTime = Singleton<PlayerState>.Instance.Map.SoonestCleanup;

		// The cleanup time is re-read here and compared with raw server time, so the ready state
		// appears only once the server has actually passed it.
		yield return new WaitUntil(() =>
        {
			return currentTime.ComputedCurrentServerTimeRaw > cleanupTime;
        });

		m_collectTimer.gameObject.SetActive(false);
		m_cleanUpButtonHandler.UpdateButtonState();
        m_animator.SetBool("CleanupReady", true);
        }
}
