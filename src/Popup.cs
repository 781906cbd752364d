using UnityEngine;

/// <summary>
/// Base popup that registers with the scene WindowManager on Awake and tracks whether it is open.
/// Close plays the animator "Close" trigger when an AnimatorLayerExit behaviour exists, and that
/// behaviour's callback finishes the close. Without one it closes at once. ClosePopup tells the
/// manager, fires PopupClosed and marks the popup closed. Destroying an open popup closes it first.
/// </summary>
public abstract class Popup : Window, IAnimatorLayerExited
{
    /// <summary>
    /// Starts true and becomes false only through Opened, so OnDestroy closes only popups that were
    /// opened.
    /// </summary>
    protected bool m_closed = true;

    public System.Action PopupClosed;

    public bool Closed { get { return m_closed; } }

    public virtual void Opened()
    {
        m_closed = false;
    }

    protected new void Awake()
    {
        m_manager = SceneSingleton<WindowManager>.Instance;        
        if( m_manager )
        {
            m_manager.Register( this );
        }
    }

    protected new void OnDestroy()
    {
        if( !Closed )
        {
            ClosePopup();
        }

        base.OnDestroy();
    }

    public virtual void Close()
    {
        if( m_animator && m_animator.GetBehaviour<AnimatorLayerExit>() )
        {
            var animatorLayerExitHandler = m_animator.GetBehaviour<AnimatorLayerExit>();
            if( animatorLayerExitHandler )
            {
                // This popup is the callback, so OnAnimatorExited finishes the close after the
                // animation.
                animatorLayerExitHandler.Callback = this;
                m_animator.SetTrigger( "Close" );
            }
            else
            {
                ClosePopup();
            }
        }
        else
        {
            ClosePopup();
        }
    }

    private void ClosePopup()
    {
        SceneSingleton<WindowManager>.Instance.ClosePopup( this );

        if( PopupClosed != null )
        {
            PopupClosed();
        }

        m_closed = true;
    }

    public void OnAnimatorExited( Animator animator )
    {
        ClosePopup();
    }
}
