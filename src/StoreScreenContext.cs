/// <summary>
/// Store screen context.
/// </summary>
public class StoreScreenContext
{
	/// <summary>
	/// Initializes a new instance
	/// </summary>
	/// <param name="previousAction">The action that got them to the store.</param>
	public StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum previousAction)
	{
		// Only the static tracking value is set; the context itself holds no state.
		TrackingPreviousScreen.PreviousAction = previousAction;
	}
}
