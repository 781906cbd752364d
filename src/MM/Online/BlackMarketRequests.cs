/*
 * Wraps black-market purchase and refresh calls as requests that log in first and then call
 * BlackMarketService, with a RequestBlockerScreen shown while waiting. A purchase copies the
 * monster and artefact from the reply into public fields, and a refresh only reports success.
 */
using System.Collections;
using MM.Online.Models;

namespace MM.Online
{
	public static class BlackMarket
	{
		public static BlackMarketPurchaseRequest Purchase(string slotID)
		{
			return new BlackMarketPurchaseRequest(slotID);
		}

		public static BlackMarketRefreshRequest Refresh()
		{
			return new BlackMarketRefreshRequest();
		}
	}

	public class BlackMarketPurchaseRequest : ServiceRequest
	{
		private string m_slotID;

		public ServerMonster Monster;
		public MM.Online.Models.ServerArtefact Artefact;

		public BlackMarketPurchaseRequest(string slotID)
		{
			m_slotID = slotID;
		}

		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;
			if (playerRequest.Player == null)
				yield break;

			BlackMarketService service = OnlineServiceManager.Instance.GetService<BlackMarketService>();

			// The blocker is shown just before the call and hidden right after the wait, so it
			// covers only the network round trip and not the login.
			SceneSingleton<RequestBlockerScreen>.Instance.Show();
			AsyncMMOperation<RewardResult> request = service.Purchase(m_slotID);
			yield return request.Wait();
			SceneSingleton<RequestBlockerScreen>.Instance.Hide();

			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				// Both fields are copied as-is from the reply, whichever of them the purchase
				// produced.
				Monster = request.Data.Monster;
				Artefact = request.Data.Artefact;

				IsSuccessful = true;
			}
		}
	}

	public class BlackMarketRefreshRequest : ServiceRequest
	{
		public BlackMarketRefreshRequest()
		{
		}

		protected override IEnumerator ProcessRequest()
		{
			LoginMMServer playerRequest = MonsterMasterUser.Login();
			yield return playerRequest;

			if (playerRequest.Player == null)
				yield break;

			BlackMarketService service = OnlineServiceManager.Instance.GetService<BlackMarketService>();

			SceneSingleton<RequestBlockerScreen>.Instance.Show();
			AsyncMMOperation<bool> request = service.RefreshBlackMarket();
			yield return request.Wait();
			SceneSingleton<RequestBlockerScreen>.Instance.Hide();

			Status = request.Request.Status;
			// Unlike the purchase, IsSuccessful is assigned on both outcomes, mirroring the
			// operation directly.
			IsSuccessful = request.IsSuccessful;
		}
	}
}
