namespace MM.Online
{
	using System;
	using MelriLor.Core;
	using MelriLor.FenbeLio;

	/// <summary>
	/// The store service handles receipts and nce frendly currency from IAP.
	/// </summary>
	public class StoreService : MMService
	{
		// Service to grab specific user.
		private PlayerService m_userService;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public StoreService() : base()
		{}

		/// <summary>
		/// Method to start the store service.
		/// </summary>
		/// <param name="requestManager">The request MANAYGER for connection.</param>
		/// <param name="serviceManager">The sevice MANAYGER.</param>
		public override void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
			// Get the user service.
			m_userService = OnlineServiceManager.Instance.GetService<PlayerService>();
		}

		/// <summary>
		/// Method to start an async operation for claiming a purchase.
		/// </summary>
		/// <returns>The operation with the above specification.</returns>
		/// <param name="receipt">The actual receipt granted by the android.</param>
		public AsyncMMOperation<RewardResult> ClaimPurchase(string receipt)
		{
			// The user comes from the player service fetched in Start, so Start must run before
			// any claim or this throws on a null service.
			Request request = new Request("/mm/store/claim_purchase", m_userService.CurrentUser, Request.Type.POST);
			request.RequestData["receipt"] = receipt;

			// The platform is fixed to "android"; the empty start value is always overwritten
			// before it is sent.
			string os = string.Empty;
			os = "android";	
			request.RequestData["os"] = os;
			
			AsyncMMOperation<RewardResult> op 	= new AsyncMMOperation<RewardResult> (request);
			request.SetCompleteCallback ((Request r) => {

                // Deserialize the responce data into a V99 result object. This object is not the entire response
                // as SOME of the response data is handled seperately by the message router. so we artificially construct
                // it using fields we do recognise.
                RewardResult result = new RewardResult();
				// On failure or an empty body the caller still gets a RewardResult, just an
				// unpopulated one, so callers must check it rather than expect null.
				if (r.IsSuccessful && r.ResponseData != null)
                {
                    // Pass the response onto the message handler.
                    MelriLor.Core.MessageDispatcher.Instance.OnMessageReceived(r);

                    // Populate our copy of the response only with info that is handled by this callback.
					result.Populate(r);
                }

                // We don't hae to worry about what to do next, the operation handler does that for us. we can simply
				// pass the appropriate response back up through it.
                op.Complete(result);
			});

            // Actually fire off the request.
            m_requestManager.Post(request);

            return op;
		}

		/// <summary>
		/// Claims a subscription receipt. Unlike ClaimPurchase, the raw request is wrapped whole in
		/// the ServerResponse, whatever the outcome.
		/// </summary>
		public AsyncMMOperation<ServerResponse> ClaimVipPurchase(string receipt)
		{
			Request request = new Request("/mm/store/subscription/claim_purchase", m_userService.CurrentUser, Request.Type.POST);
			request.RequestData["receipt"] = receipt;

			string os = string.Empty;
			os = "android";
			request.RequestData["os"] = os;

			// Only the platform string is logged, never the receipt itself.
			Log.Debug(string.Format("<Subscription Receipt:{0}>", os));

			AsyncMMOperation<ServerResponse> op = new AsyncMMOperation<ServerResponse>(request);
			request.SetCompleteCallback((Request r) => {
				ServerResponse response = new ServerResponse(r);
				if (r.IsSuccessful && r.ResponseData != null)
				{
					// Pass the response onto the message handler.
					MessageDispatcher.Instance.OnMessageReceived(r);
				}
				// We don't hae to worry about what to do next, the operation handler does that for us. we can simply
				// pass the appropriate response back up through it.
				op.Complete(response);
			});

			// Actually fire off the request.
			m_requestManager.Post(request);

			return op;
		}

		/// <summary>
		/// Records that a timeline offer was shown, sending the predicted 28 day spend as an
		/// argument; the callback parameter is never invoked here.
		/// </summary>
		public AsyncMMOperation<ServerResponse> TimelineOfferView(float predictedSpend28Days,  Action<ServerResponse> onCompleteCallback = null)
		{
			Request request = new Request("/mm/store/tlo_view", m_userService.CurrentUser, Request.Type.POST);
			AsyncMMOperation<ServerResponse>	op 	= new AsyncMMOperation<ServerResponse> (request);
			request.SetArgument("predicted_spend", predictedSpend28Days);
			request.SetCompleteCallback ((Request r) => {
				// Deserialize the responce data into a V99 result object. This object is not the entire response
				// as SOME of the response data is handled seperately by the message router. so we artificially construct
				// it using fields we do recognise.
				ServerResponse response = new ServerResponse(null);
				// Success stays false unless the request succeeded and returned a body;
				// RequestStatus is only copied on success.
				if (r.IsSuccessful && r.ResponseData != null)
				{
					// Pass the response onto the message handler.
					MessageDispatcher.Instance.OnMessageReceived(r);

					// Populate our copy of the response only with info that is handled by this callback.
					response.Success = true;
					response.RequestStatus = r.Status;
				}
				// We don't hae to worry about what to do next, the operation handler does that for us. we can simply
				// pass the appropriate response back up through it.
				op.Complete(response);
			});
			
			// Actually fire off the request.
			m_requestManager.Get(request);
			
			return op;
		}
	}
}
