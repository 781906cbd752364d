/*
 * Runs in-app purchases on top of the store manager and the game server. Purchase starts a
 * coroutine that calls the store and waits for the store event handlers to move m_status off
 * RequestingPurchase. It then claims the receipt with the server and, on success, finishes the
 * store transaction and shows a thanks popup followed by any monster or artefact popups.
 * Transactions the store reports while no purchase is being requested are queued, and
 * VerifyPendingPurchases claims them later one by one. m_status is the shared state through which
 * the event handlers and the purchase coroutine pass results to each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MMStore : SceneSingleton<MMStore>
{
	/// <summary>
	/// Transactions reported outside an active purchase request. Each TransactionId is added only
	/// once, and VerifyPendingPurchases drains the list.
	/// </summary>
	readonly List<MelriLor.Store.Transaction> m_pendingTransactions = new List<MelriLor.Store.Transaction>();
	StorePurchaseStatus m_status;

	/// <summary>
	/// Transaction delivered by PurchaseSucceeded during a request, later read by the verify
	/// coroutines.
	/// </summary>
	MelriLor.Store.Transaction m_currentTransaction;

	/// <summary>
	/// Makes a second caller of VerifyPendingPurchases wait for the running pass instead of
	/// starting another.
	/// </summary>
	bool m_processingPastTransactions = false;

	void OnEnable()
	{
		MelriLor.Store.StoreManager.PurchaseSucceeded += PurchaseSucceeded;
		MelriLor.Store.StoreManager.PurchaseFailed += PurchaseFailed;
		MelriLor.Store.StoreManager.PurchaseFinished += PurchaseFinished;

		// Restoring has to wait for the catalogue, so it runs as a coroutine. StopAllCoroutines in
		// OnDisable cancels it if the object is disabled first.
		StartCoroutine(AttemptRestorePurchases());
	}

	private void OnDisable()
	{
		MelriLor.Store.StoreManager.PurchaseSucceeded -= PurchaseSucceeded;
		MelriLor.Store.StoreManager.PurchaseFailed -= PurchaseFailed;
		MelriLor.Store.StoreManager.PurchaseFinished -= PurchaseFinished;

		StopAllCoroutines();
	}

	public IEnumerator AttemptRestorePurchases()
	{
		// Waiting for the successful catalog fetch
		yield return new WaitUntil(() => MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance != null
		                                 && MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.StoreReady
		                                 && MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.Catalogue != null
		                                 && MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.Catalogue.Products != null
		                                 && MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.Catalogue.Products.Count > 0
		                                 && MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.Catalogue.State == MelriLor.Store.ProductCatalogue.CatalogueState.Latest);

		// Reached only once the store is ready and its catalogue holds at least one product in the
		// Latest state. Any transaction the store then reports through PurchaseSucceeded while no
		// purchase is requested gets queued as pending.
		Restore();
	}

	public AsyncStoreOperation Purchase(MelriLor.Store.StoreProduct product, bool isSubscription = false)
	{
		// The operation is returned before the purchase runs; the coroutine completes it later
		// with the final status.
		AsyncStoreOperation response = new AsyncStoreOperation();
		StartCoroutine(PurchaseProductCoroutine(product, response, isSubscription));
		return response;
	}

	IEnumerator PurchaseProductCoroutine(MelriLor.Store.StoreProduct product, AsyncStoreOperation response, bool isSubscription = false)
	{
		// The wallet block and the blocker screen cover the whole flow. The failure branches hide
		// the blocker themselves, and the verify coroutines hide it as soon as the server answers.
		PlayerState.Instance.Wallet.BlockVisualCurrencyUpdate = true;
		SceneSingleton<RequestBlockerScreen>.Instance.Show();

		// Set before calling the store, so a callback that arrives during the call is treated as
		// the answer to this request and not queued.
		m_status = StorePurchaseStatus.RequestingPurchase;

		if (MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.PurchaseProduct(product))
		{
			// Any change ends the wait: PurchaseSucceeded sets PurchaseSuccess or PurchaseFailed,
			// PurchaseFailed sets PurchaseFailed, and PurchaseFinished sets VerifySuccess.
			yield return new WaitUntil(() => m_status != StorePurchaseStatus.RequestingPurchase);

			if (m_status == StorePurchaseStatus.PurchaseSuccess)
			{
				MelriLor.Core.Log.Debug("MMStore - PurchaseProductCoroutine");

				// The caller receives the status left after verification. It stays
				// VerifyingPurchase unless ShowFailedVerifyPurchase sets VerifyFail or a
				// PurchaseFinished callback sets VerifySuccess in the meantime.
				m_status = StorePurchaseStatus.VerifyingPurchase;
				if (isSubscription)
					yield return VerifySubscriptionPurchase(m_currentTransaction);
				else
					yield return VerifyPurchase(m_currentTransaction);

				response.Complete(m_status);
			} else
			{
				//Purchase was unsuccesful
				response.Complete(StorePurchaseStatus.PurchaseFailed);
				SceneSingleton<RequestBlockerScreen>.Instance.Hide();
			}
		} else
		{
			response.Complete(StorePurchaseStatus.PurchaseFailed);
			SceneSingleton<RequestBlockerScreen>.Instance.Hide();
		}

		// Every path reaches this line, so the wallet block is lifted after failures too.
		PlayerState.Instance.Wallet.BlockVisualCurrencyUpdate = false;
	}

	public void Restore()
	{
		MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.RestorePurchases();
	}

	IEnumerator VerifySubscriptionPurchase(MelriLor.Store.Transaction transaction)
	{
		MM.Online.ClaimVipPurchaseRequest request = MM.Online.Store.ClaimVipPurchase(transaction.Receipt, false);
		yield return request;
		// Hidden as soon as the server answers, before the popups of either outcome are triggered.
		SceneSingleton<RequestBlockerScreen>.Instance.Hide();

		if (request.IsSuccessful)
		{
			MelriLor.Core.Log.Debug("MMStore - VerifySubscriptionPurchase() SUCCESS finish trans");
			// The store transaction is finished only after the server has accepted the receipt, or
			// in ShowFailedVerifyPurchase after the server reports it as already claimed.
			MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.FinishTransaction(transaction);

			MMStoreProduct product = new MMStoreProduct(transaction.Product);

			Tracking.TrackPurchaseAnalytics(transaction, product);

			State thanksPopup = WindowFlow.Instance.Trigger<MMStoreProduct>("StoreThanks", product);
			// Waits first for the thanks state to become active and then for it to exit, so the
			// popups that follow never overlap it.
			yield return new WaitUntil(() => WindowFlow.Instance.ActiveState == thanksPopup);
			yield return new WaitUntil(() => thanksPopup.StateHasExited);
		} else
		{
			ShowFailedVerifyPurchase(request, transaction);
		}
	}

	IEnumerator VerifyPurchase(MelriLor.Store.Transaction transaction)
	{
		MM.Online.ClaimStorePurchaseRequest request = MM.Online.Store.ClaimPurchase(transaction.Receipt, false);
		yield return request;
		SceneSingleton<RequestBlockerScreen>.Instance.Hide();

		if (request.IsSuccessful)
		{
			MelriLor.Core.Log.Debug("MMStore - VerifyPurchase() SUCCESS finish trans");
			MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.FinishTransaction(transaction);

			MMStoreProduct product = new MMStoreProduct(transaction.Product);

			Tracking.TrackPurchaseAnalytics(transaction, product);

			State thanksPopup = WindowFlow.Instance.Trigger<MMStoreProduct>("StoreThanks", product);
			yield return new WaitUntil(() => WindowFlow.Instance.ActiveState == thanksPopup);
			yield return new WaitUntil(() => thanksPopup.StateHasExited);

			// The server response may name a monster and an artefact. Each is looked up in the
			// local player state and shown in its own popup, one after the other, and a failed
			// lookup only logs.
			if (request.Monster != null)
			{
				var monster = PlayerState.Instance.Monsters.Find(m => m.MonsterIdentifier == request.Monster.Type);
				if (monster != null)
				{
					Definitions.RewardDefinition reward = product.Reward;
					// An empty MonsterIdentifier selects MonsterRandomShards; otherwise
					// MonsterShards is the count passed to the evolution popup.
					int shards = string.IsNullOrEmpty(reward.MonsterIdentifier) ? reward.MonsterRandomShards : reward.MonsterShards;
					MonsterEvolutionContext evoContext = new MonsterEvolutionContext(monster, shards);

					State state = WindowFlow.Instance.Trigger<MonsterEvolutionContext>("MonsterEvolutionPopup", evoContext);
					yield return new WaitUntil(() => WindowFlow.Instance.ActiveState == state);
					yield return new WaitUntil(() => state.StateHasExited);
				} else
				{
					MM.Log.DebugRed(string.Format("Failed to find monster in player collection identifier={0}.", request.Monster.Type));
				}
			}

			if (request.Artefact != null)
			{
				Artefact artefact = PlayerState.Instance.Artefacts.Find(a => a.Definition.Identifier == request.Artefact.ArtefactIdentifier);
				if (artefact != null)
				{
					State state = WindowFlow.Instance.Trigger<Artefact>("CapturedArtefact", artefact);
					yield return new WaitUntil(() => WindowFlow.Instance.ActiveState == state);
					yield return new WaitUntil(() => state.StateHasExited);
				} else
				{
					MM.Log.DebugRed(string.Format("Failed to find artefact identifier={0}.", request.Artefact.ArtefactIdentifier));
				}
			}

		} else
		{
			ShowFailedVerifyPurchase(request, transaction);
		}

		// Cleared here, and again by PurchaseProductCoroutine once this coroutine returns.
		PlayerState.Instance.Wallet.BlockVisualCurrencyUpdate = false;
	}

	void ShowFailedVerifyPurchase(MM.Online.ServiceRequest request, MelriLor.Store.Transaction transaction)
	{
		// Any other error, including a missing status, sets VerifyFail and shows the verification
		// failure popup. In that case the store transaction stays unfinished.
		if (request.Status != null && request.Status.MMServerError == MM.Online.Error.ReceiptAlreadyClaimed)
		{
			// ReceiptAlreadyClaimed only means item already granted, so it's safe to finish transaction
			// to prevent double granting a premium currency
			MelriLor.Core.Log.Debug("MD | MMStore - VerifyPurchase() ReceiptAlreadyClaimed!");
			MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.FinishTransaction(transaction);

			MMStoreProduct product = new MMStoreProduct(transaction.Product);
			Tracking.TrackPurchaseAnalytics(transaction, product);
		}
		else
		{
			MelriLor.Core.Log.Debug("MD | MMStore - VerifyPendingPurchases() FAILURE : {0}", request.Status != null ? request.Status.ToString() : "null");
			m_status = StorePurchaseStatus.VerifyFail;
			MM.MMError.LaunchPopup(MM.ErrorType.VerificationFailure);
		}
	}

	void PurchaseSucceeded(MelriLor.Store.Transaction transaction)
	{
		MelriLor.Core.Log.Debug("MD | MMStore - PurchaseSucceeded()");

		if (m_status == StorePurchaseStatus.RequestingPurchase)
		{
			m_currentTransaction = transaction;
			// A null transaction from the store ends the request as a failure.
			m_status = transaction == null ? StorePurchaseStatus.PurchaseFailed : StorePurchaseStatus.PurchaseSuccess;
		} 
		else if (!m_pendingTransactions.Exists(x => x.TransactionId == transaction.TransactionId)) 
		{
			// Outside a request, the transaction is queued once per TransactionId for
			// VerifyPendingPurchases.
			m_pendingTransactions.Add(transaction);
		}
	}

	void PurchaseFailed(string error)
	{
		MelriLor.Core.Log.Debug("MD | MMStore - PurchaseFailed() " + error);
		// Sets failure whether or not a purchase is currently being requested.
		m_status = StorePurchaseStatus.PurchaseFailed;
	}

	void PurchaseFinished(MelriLor.Store.Transaction transaction)
	{
		// Overwrites m_status with VerifySuccess whenever the store reports a finished
		// transaction.
		m_status = StorePurchaseStatus.VerifySuccess;
	}

	public IEnumerator VerifyPendingPurchases()
	{
		// A concurrent caller waits for the running pass to end and returns without processing
		// anything itself.
		if (m_processingPastTransactions)
		{
			yield return new WaitWhile(() => m_processingPastTransactions);
			yield break;
		}

		m_processingPastTransactions = true;

		while (m_pendingTransactions.Count > 0)
		{
			// Takes the oldest entry. It is removed before the server call, so a failed claim is
			// not retried within this pass.
			MelriLor.Store.Transaction transaction = m_pendingTransactions[0];
			MelriLor.Core.Log.Debug("MMStore - process pending transaction: {0}, {1}", transaction.ProductIdentifier, transaction.TransactionId);
			m_pendingTransactions.Remove(transaction);

			// Storage key recording that a transaction was claimed. For example, transaction id 42
			// gives "st:trans:42".
			var productKey = string.Format("st:trans:{0}", transaction.TransactionId);
			// This transaction has been verified already and it's not finished yet.
			if (MelriLor.Core.Storage.KeyValueStorage.TryGetKeyValue(productKey, out MelriLor.Core.Storage.DictionaryValue v))
				continue;

			MM.Online.ServiceRequest request;
			// Products in the "subscription" category go through the VIP claim; all others use the
			// normal claim.
			if (transaction.Product.Category == "subscription")
			{
				request = MM.Online.Store.ClaimVipPurchase(transaction.Receipt, false);
			} 
			else
			{
				request = MM.Online.Store.ClaimPurchase(transaction.Receipt, false);
			}

			yield return request;

			if (request.IsSuccessful)
			{
				MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.FinishTransaction(transaction);
				// Recording the key makes later passes skip this transaction if the store reports
				// it again.
				MelriLor.Core.Storage.KeyValueStorage.SetDictionary(productKey);
			} 
			else if (request.Status == null)
			{
				// With no status, the transaction is neither finished nor recorded, so a later
				// pass may claim it again if it is re-queued.
				MM.MMError.LaunchPopup(MM.ErrorType.VerificationFailure);
			}
			else if (request.Status.MMServerError == MM.Online.Error.ReceiptAlreadyClaimed)
			{
				// ReceiptAlreadyClaimed only means item already granted, so it's safe to finish transaction
				// to prevent double granting a premium currency
				MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.FinishTransaction(transaction);
				MelriLor.Core.Storage.KeyValueStorage.SetDictionary(productKey);
			} 
			else
			{
				MelriLor.Core.Log.Debug("MD | MMStore - VerifyPendingPurchases() FAILURE : {0}", request.Status.ToString());
				MM.MMError.LaunchPopup(MM.ErrorType.VerificationFailure);
			}

			// Waits one physics step between transactions instead of claiming them back to back.
			yield return new WaitForFixedUpdate();
		}

		// Clearing the flag releases any callers waiting in the early-return branch.
		m_processingPastTransactions = false;
		m_pendingTransactions.Clear();
	}
}
