using MelriLor.Core;

/// <summary>
/// Counts the refreshes of the mercenary slot since the last battle began: a few paid ones and a few
/// through a video ad.
/// </summary>
public class MercRefresh : Singleton<MercRefresh>
{
	public enum Type
	{
		Premium,
		Ad
	}

	private const int c_maxPremiumRefreshes = 3;
	private const int c_maxAdRefreshes = 2;

	private int m_premiumRefreshes;
	private int m_adRefreshes;

	public bool CanRefreshPremium()
	{
		return m_premiumRefreshes < c_maxPremiumRefreshes;
	}

	public bool CanRefreshAd()
	{
		return m_adRefreshes < c_maxAdRefreshes;
	}

	public bool CanRefresh()
	{
		return CanRefreshPremium() || CanRefreshAd();
	}

	public void OnMercRefresh(Type type)
	{
		if (type == Type.Premium)
		{
			m_premiumRefreshes++;
		}
		else
		{
			m_adRefreshes++;
		}
	}

	public void OnBattleStart()
	{
		m_premiumRefreshes = 0;
		m_adRefreshes = 0;
	}
}
