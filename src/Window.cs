/*
 * Base for UI windows that WindowManager manages. Awake registers the window and, if its root
 * starts active, shows it through the manager. OnDestroy hides a showing window and unregisters
 * it. Hide either plays a Close animation and waits for the AnimatorLayerExit callback before
 * deactivating the root, or deactivates the root at once. The Trigger calls forward state names to
 * the window's FlowMachine.
 */
using Fabric;

using UnityEngine;

public class Window : MonoBehaviour, IAnimatorLayerExited
{
    public enum Mode
    {
        Stack,
        Overlay,
        Top
    }

    [SerializeField]
    private string m_name = null;
    public string Name { get { return m_name; } }

    [SerializeField]
    protected Animator m_animator = null;
    public Animator Animator { get { return m_animator; } }

    [SerializeField]
    protected Canvas m_canvas = null;
    public Canvas Canvas {  get { return m_canvas; } }

    [SerializeField]
    protected Canvas[] m_canvasChildren = null;
    public Canvas[] CanvasChildren { get { return m_canvasChildren; } }

    [SerializeField]
    private GameObject m_window = null;
    public GameObject WindowRoot { get { return m_window; } }
    
    [SerializeField]
    private Mode m_mode = Mode.Stack;
    
    [SerializeField]
    [Tooltip("Clears the modes stack when shown")]
    private bool m_clearStack = false;

    [Tooltip("If the window mode is Stack and this is set then it can allow for some optimisation in Window display")]
    [SerializeField]
    private bool m_isFullscreen = false;
    
    public bool IsFullscreen
    {
        get
        {
            return m_isFullscreen;
        }
    }

    public Mode WindowMode
    {
        get
        {
            return m_mode;
        }
    }

    /// <summary>
    /// Visibility is the root GameObject's own active flag, not its state in the hierarchy.
    /// </summary>
    public bool Showing
    {
        get { return m_window.activeSelf; }
    }

    public bool ClearStack
    {
        get { return m_clearStack; }
    }

    //FlowMachine Stuff:
    public FlowMachine WindowFlow; // The Flow instance
    /// <summary>
    /// These calls need WindowFlow to be assigned in the inspector or by code before they run.
    /// </summary>
    public State TriggerAndGetState(string stateName)
    {
        return WindowFlow.Trigger(stateName);
    }

    public State TriggerAndGetState<T>(string stateName, T context)
    {
        return WindowFlow.Trigger<T>(stateName, context);
    }

    public void Trigger(string stateName)
    {
        WindowFlow.Trigger(stateName);
    }

    public void Trigger<T>(string stateName, T context)
    {
        WindowFlow.Trigger(stateName, context);
    }

    protected WindowManager m_manager;

    protected void Awake()
    {
        m_manager = SceneSingleton<WindowManager>.Instance;

        // A window that finds no WindowManager in the scene is neither registered nor shown.
        if(m_manager)
        {
            m_manager.Register(this);

            if (WindowRoot.activeSelf)
            {
                WindowManager.Show(this);
            }
        }
    }

    protected void OnDestroy()
    {
        if (m_manager)
        {
            if(Showing)
                WindowManager.Hide(this, true);

            m_manager.Unregister(this);
        }
    }

    public void ShowWindow(string windowName)
    {
        WindowManager.Show(windowName);
    }

    public void HideWindow(string windowName)
    {
        WindowManager.Hide(windowName);
    }

    /// <summary>
    /// Hides this window by name through WindowManager rather than by calling Hide directly.
    /// </summary>
    public void HideWindow()
	{
        HideWindow(Name);
	}

    public virtual void Hide()
    {
        // With an AnimatorLayerExit behaviour, the root stays active until the Close animation's
        // layer exits and OnAnimatorExited runs.
        if(m_animator && m_animator.GetBehaviour<AnimatorLayerExit>())
        {
            AnimatorLayerExit layerDetector = m_animator.GetBehaviour<AnimatorLayerExit>();

            if(layerDetector)
            {
                layerDetector.Callback = this;
                m_animator.SetTrigger("Close");
            }
            else
            {
                m_window.SetActive(false);
                if (m_animator)
                    m_animator.enabled = false;
            }
        }
        else
        {
            // With no animator or exit behaviour, the window hides at once, and disabling the
            // animator stops it from evaluating.
            m_window.SetActive(false);
            if (m_animator)
                m_animator.enabled = false;
        }
    }

    /// <summary>
    /// AnimatorLayerExit calls this after the Close animation to finish what Hide deferred.
    /// </summary>
    public void OnAnimatorExited(Animator animator)
    {
        m_window.SetActive(false);
        if (m_animator)
            m_animator.enabled = false;
    }
    
    public virtual void OnFocusLost()
    {
        
    }

    /// <summary>
    /// Records this window's Name as the last screen whenever it gains focus. Overrides should call
    /// base to keep that.
    /// </summary>
    public virtual void OnFocusGained()
    {
        TrackingPreviousScreen.SetLastScreen(Name);
    }
}
