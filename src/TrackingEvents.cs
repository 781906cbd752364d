/// <summary>
/// The game's analytics facade. Analytics keeps nothing in this build, so each event is dropped; the
/// player's tracked totals live in TrackingStorage.
/// </summary>
public partial class Tracking
{
	static Tracking s_instance;

	public static Tracking Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new Tracking();
			}
			return s_instance;
		}
	}

	public void Init()
	{
	}

	public static void Login()
	{
	}

	public static void RateGameEvent(string popup, string action)
	{
	}

	public static void OfferViewed(string productName, int timesShown)
	{
	}

	public static void OfferAccepted(string productName)
	{
	}

	public static void IVIView(string placement)
	{
	}

	public static void MasterLevelUp(int level)
	{
	}

	public static void TrackRequestError(int errorCode)
	{
	}
}
