/*
 * Asset holding the seconds between offers, the offer length in seconds, and the maximum number of
 * impressions.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "First Time Offer Config")]
public class FirstTimeOfferConfig : ScriptableObject
{
	public int m_secondsBetweenOffers;
	public int m_secondsOfferDuration;
	public int m_maxImpressions;
}
