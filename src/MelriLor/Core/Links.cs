namespace MelriLor.Core
{
	/// <summary>
	/// The addresses of the game's pages outside the app.
	/// </summary>
	public static class Links
	{
		public static string RateGame()
		{
			return "market://details?id=" + UnityEngine.Application.identifier;
		}

		public static string TermsOfService()
		{
			return "http://www.example.com/terms";
		}

		public static string CustomerSupport()
		{
			return "http://faq.example/customer/en/portal/emails/new?lang=en";
		}

		public static string MoreGames()
		{
			return "http://www.example.com/games";
		}
	}
}
