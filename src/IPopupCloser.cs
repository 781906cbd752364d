/// <summary>
/// Closes a popup and passes a result value of type T back.
/// </summary>
public interface IPopupCloser<T>
{
	void CloseWithResult(T result);
}
