using UnityEngine;

/// <summary>
/// The outcome of an MMStore purchase, yielded on until the purchase and its verification have ended.
/// </summary>
public class AsyncStoreOperation : CustomYieldInstruction
{
	public bool IsComplete { get; private set; }
	public StorePurchaseStatus Status { get; private set; }

	public bool IsSuccessful
	{
		get { return IsComplete && Status == StorePurchaseStatus.VerifySuccess; }
	}

	public override bool keepWaiting
	{
		get { return !IsComplete; }
	}

	public void Complete(StorePurchaseStatus status)
	{
		Status = status;
		IsComplete = true;
	}
}
