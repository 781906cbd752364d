public static class Constants
{
	/// <summary>
	/// A const is built into each caller, so a change needs those callers rebuilt.
	/// </summary>
	public const string ChargeAnimName = "Charge";
}
