/*
 * Finds the largest group of matching gems while the board is idle and makes that group flash now
 * and then as a hint. Update runs a small state machine. When the board is clear and no cluster is
 * stored, it scans with the board's FindMatches and keeps the biggest result, then alternates a
 * delay timer and a flash timer. A stored cluster is dropped, with its flashing switched off, when
 * the board becomes locked, busy or inactive, or when the board input reports a gem selection. The
 * next clear frame scans again.
 */
using UnityEngine;
using System.Collections.Generic;

public class BiggestClusterSeeker : MonoBehaviour
{
	private enum NotificationState {
		Disabled = 0,
		DelayTimer = 1,
		PlayTimer = 2
	}

	private List<Gem> m_biggestCluster = new List<Gem>();
	private Board m_board;

	private bool m_isClusterAnimateable;

	private float m_notificationTime = 4.0f;
	private float m_notificationLength = 1.5f;
	
	private float m_time;
	private NotificationState m_notificationState;
	
	private bool isClearedToSeek
	{
		get{
			return !m_board.Locked && !m_board.Busy && m_board.isActiveAndEnabled;
		}
	}
	
	void OnEnable()
	{
		m_board.Input.OnBoardInputChanged += OnBoardGemInputUpdated;
	}
	
	void OnDisable()
	{
		m_board.Input.OnBoardInputChanged -= OnBoardGemInputUpdated;
	}
	
	void Awake()
	{
		m_board = GetComponent<Board>();
	}
	
	void Update()
	{	
		// If the scan finds nothing, the list stays empty, so a board with no clusters is scanned
		// again every frame.
		if(isClearedToSeek && m_biggestCluster.Count <= 0)
		{
			m_biggestCluster = getBiggestCluster();
			
			m_isClusterAnimateable = true;
			m_notificationState = NotificationState.DelayTimer;
		}
		else if(isClearedToSeek && m_biggestCluster.Count > 0)
		{
			processNotification();
		}
		else if(!isClearedToSeek && m_biggestCluster.Count > 0)
		{
			resetSeeker();
		}
	}
	
	private void OnBoardGemInputUpdated(BoardInput.State state, Gem gem)
	{
		if(state == BoardInput.State.GemSelected)
		{
			resetSeeker();
		}
	}
	
	/// <summary>
	/// The flash is switched off before the list is cleared, because once it is cleared those gems
	/// can no longer be reached to stop them.
	/// </summary>
	private void resetSeeker()
	{
		m_isClusterAnimateable = false;
		playAnimationOn(m_biggestCluster, m_isClusterAnimateable);
		
		m_time = 0.0f;
		
		m_notificationState = NotificationState.Disabled;
		
		m_biggestCluster.Clear();
	}
	
	private void processNotification()
	{
		m_time += Time.deltaTime;
		
		// With the defaults, a cluster waits just over 4 seconds, flashes for just over 1.5
		// seconds, then waits again, repeating until the seeker is reset.
		switch(m_notificationState)
		{
		case NotificationState.DelayTimer:
		{
			if(m_time > m_notificationTime)
			{
				playAnimationOn(m_biggestCluster, m_isClusterAnimateable);
				
				m_time = 0.0f;
				m_notificationState = NotificationState.PlayTimer;	
			}
			
			break;
		}
			
		case NotificationState.PlayTimer:
		{
			if(m_time > m_notificationLength)
			{
				playAnimationOn(m_biggestCluster, !m_isClusterAnimateable);
				
				m_time = 0.0f;
				
				m_notificationState = NotificationState.DelayTimer;	
			}
			
			break;
		}
			
		default:
			break;
		}
	}
	
	private List<Gem> getBiggestCluster()
	{
		List<Gem> traversedGems = new List<Gem>();
		List<Gem> biggestCluster = new List<Gem>();
		
		for(int i = 0; i < m_board.Gems.Count; ++i)
		{
			Gem currentGem = m_board.Gems[i];
			if(currentGem == null)
				continue;
			
			if(traversedGems.Contains(currentGem) && !currentGem.isActiveAndEnabled)
				continue;
			
			List<Gem> currentCluster = new List<Gem>();
			m_board.FindMatches(currentGem, currentCluster);
			
			traversedGems.AddRange(currentCluster);
			
			if(currentCluster.Count > biggestCluster.Count)
				biggestCluster = currentCluster;
		}

		return biggestCluster;
	}
	
	private void playAnimationOn(List<Gem> gems, bool animate)
	{		
		for(int i =0; i < gems.Count; ++i)
		{
			gems[i].SetFlashForBiggestCluster(animate);
		}
	}
}
