/// <summary>
/// A popup that can be opened and closed.
/// </summary>
/// <typeparam name="T">A given type to to pass to the open method.</typeparam>
public abstract class Popup<T> : Popup, IPopupOpener<T>, IPopupCloser<T>
{
    public System.Action<T> CloseCallbackWithResult;

    public abstract bool Open( T arg0 );

    /// <summary>
    /// Replaces any earlier PopupClosed handler instead of adding to it.
    /// </summary>
    public bool Open( T arg0, System.Action callback )
    {
        PopupClosed = callback;
        return Open( arg0 );
    }

    public bool Open( T arg0, System.Action<T> callbackWithResult )
    {
        CloseCallbackWithResult = callbackWithResult;
        return Open( arg0 );
    }

    /// <summary>
    /// Bypasses ClosePopup, so PopupClosed is not fired and Closed stays unchanged.
    /// </summary>
    public void CloseWithResult( T result )
    {
        SceneSingleton<WindowManager>.Instance.ClosePopup( this );
        if( CloseCallbackWithResult != null )
        {
            CloseCallbackWithResult( result );
        }
    }
}
