/*
 * Records gems popped per tap, with and without cascades, sending an event for each tap and a
 * summary per turn. OnTurnFinished sends totals and averages and then clears both lists, so each
 * summary covers one turn.
 */
using System.Collections.Generic;
using MelriLor.Analytics;
using UnityEngine;

public class PlayerAnalytics
{
	private const string EventName = "PlayerAnalytics";
	private const string PlayerTypeKey = "PlayerType";

	private List<int> m_gemsPoppedPerTap = new List<int>();
	private List<int> m_gemsPoppedPerTapWithCascades = new List<int>();

	public void OnMatchChosen(int gemCount)
	{
		m_gemsPoppedPerTap.Add(gemCount);

		AnalyticEvent analyticEvent = Analytics.Event(EventName);

		analyticEvent.AddInt("GemsPoppedPerTap", gemCount);

		Analytics.Send(analyticEvent);
	}

	public void OnMatchingFinished(int gemCountWithCascades)
	{
		m_gemsPoppedPerTapWithCascades.Add(gemCountWithCascades);
		AnalyticEvent analyticEvent = Analytics.Event(EventName);

		analyticEvent.AddInt("GemsPoppedPerTapWithCascades", gemCountWithCascades);

		Analytics.Send(analyticEvent);
	}

	public void OnTurnFinished()
	{
		AnalyticEvent analyticEvent = Analytics.Event(EventName);

		analyticEvent.AddInt("TotalGemsPoppedPerTurn", GetTotal(m_gemsPoppedPerTap));
		analyticEvent.AddInt("TotalGemsPoppedPerTurnWithCascades", GetTotal(m_gemsPoppedPerTapWithCascades));

		// Taps of 3 and 5 give a total of 8 and an average of 4.0; a turn with no taps gives 0 for
		// both.
		analyticEvent.AddFloat("AverageGemsPoppedPerTurn", GetAverageFloat(m_gemsPoppedPerTap));
		analyticEvent.AddFloat("AverageGemsPoppedPerTurnWithCascades", GetAverageFloat(m_gemsPoppedPerTapWithCascades));

		Analytics.Send(analyticEvent);

		m_gemsPoppedPerTap.Clear();
		m_gemsPoppedPerTapWithCascades.Clear();
	}

	private float GetAverageFloat(List<int> values)
	{
		if (values == null)
		{
			return 0;
		}

		if (values.Count == 0)
		{
			return 0;
		}

		// Casting before dividing keeps the fraction: a total of 7 over 2 taps gives 3.5, not 3.
		return (float)GetTotal(values) / (float)values.Count;
	}

	private int GetTotal(List<int> values)
	{
		int result = 0;
		for (int i = 0; i < values.Count; ++i)
		{
			result += values[i];
		}

		return result;
	}

	private float ConvertTo2dp(float value)
	{
		// Rounds to two decimals, so 1.236 becomes 1.24.
		return Mathf.Round(value * 100f) / 100f;
	}
}
