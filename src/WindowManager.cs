using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;


/// <summary>
/// Scene singleton that owns window and popup registration, the three window stacks plus the popup
/// stack, canvas sorting orders and the UI camera.
/// </summary>
public class WindowManager : SceneSingleton<WindowManager>
{
    // Camera used by UI system to populate its Canvas' camera member during setup
    [SerializeField]
    private Camera m_camera = null;

    // Window lists
    [SerializeField]
    private List<Window> m_windows = new List<Window>();

    [SerializeField]
    private List<Popup> m_popups = new List<Popup>();

    /// <summary>
    /// Stack windows sort from 10, overlays from 100, top windows from 200 and popups from 300, so
    /// each group stays above the one before it while under 90 are open.
    /// </summary>
    private List<Window> m_stack = new List<Window>();

    private List<Window> m_overlayStack = new List<Window>();

    private List<Window> m_topStack = new List<Window>();

    private List<Window> m_popupStack = new List<Window>();

    // Sorting order starting points so that stacking child canvases is consistent
    private static int s_layer = 10;
    private static int s_overlayLayer = 100;
    private static int s_topLayer = 200;
    private static int s_popupLayer = 300;

    private int m_layer = s_layer;
    private int m_overlayLayer = s_overlayLayer;
    private int m_topLayer = s_topLayer;
    private int m_popupLayer = s_popupLayer;

    // Authored sorting order of each child canvas, recorded the first time it is layered
    private Dictionary<UnityEngine.Object, int> m_childOffsets = new Dictionary<UnityEngine.Object, int>();


    public Camera Camera
    {
        get { return m_camera; }
        // Setting the camera pushes it to every registered window and popup canvas at once.
        set { m_camera = value; UpdateWindowCameras(); }
    }


    // Enforce singleton
    void Awake()
    {
        UnityEngine.Object instance = s_instance;
        if (instance == null)
        {
            s_instance = this;
        }
        else if (instance != this)
        {
            // The duplicate hands its assigned camera to the surviving manager before it is
            // destroyed, so a new scene can still supply its camera.
            if (Camera)
            {
                s_instance.Camera = Camera;
            }

            // Destroys only this component, not its GameObject.
            DestroyImmediate(this);
        }
    }


    /// <summary>
    /// Register a Window with the Manager. 
    /// </summary>
    /// 
    /// <param name="window"></param>
    public void Register(Window window)
    {
        if (window is Popup)
        {
            if (!m_popups.Contains(window as Popup))
            {
                m_popups.Add(window as Popup);
            }
        }
        else
        {
            if (!m_windows.Contains(window))
            {
                m_windows.Add(window);
            }
        }
    }


    /// <summary>
    /// Unregister a Window with the manager.
    /// </summary>
    /// 
    /// <param name="window"></param>
    public void Unregister(Window window)
    {
        if (window is Popup)
        {
            Popup popup = window as Popup;

            // A popup still on the popup stack is closed first so the layer counter and stack stay
            // consistent.
            if (m_popupStack.Contains(window))
            {
                popup.Close();
            }

            m_popups.Remove(window as Popup);
        }
        else
        {
            // Remove from stacks
            if (m_stack.Contains(window) || m_overlayStack.Contains(window) || m_topStack.Contains(window))
            {
                // Hides without focus handling is not used here; checkFocus is true, so the other
                // windows regain focus.
                Hide(window, true);
            }

            m_windows.Remove(window);
        }
    }


    /// <summary>
    /// Show a Window belonging to the active Scene.
    /// </summary>
    /// 
    /// <param name="name"></param>
    public static Window Show<T>(string name, T context)
    {
        Window window = SceneSingleton<WindowManager>.Instance.m_windows.Find(w => w.Name == name);
        if (window)
        {
            return Show<T>(window, context);
        }
        return null;
    }


    /// <summary>
    /// Show a window. If authored as a UI.Window and deriving from IShowable, 
    /// the window will be present to display itself to the player. If it is
    /// based off a Canvas and IShowable, it will need to register itself.
    /// </summary>
    /// 
    /// <param name="window"></param>
    public static Window Show<T>(Window window, T context)
    {
        SceneSingleton<WindowManager>.Instance.ShowWindow(window);

        IShowable<T> showable = window as IShowable<T>;
        if (showable != null) showable.Show(context);

        return window;
    }


    /// <summary>
    /// Show a Window belonging to the active Scene.
    /// </summary>
    /// 
    /// <param name="windowName"></param>
    public static Window Show(string windowName)
    {
        Window window = SceneSingleton<WindowManager>.Instance.m_windows.Find(w => w.Name == windowName);
        if (window)
        {
            return Show(window);
        }

        return null;
    }


    /// <summary>
    /// Show a window. If authored as a UI.Window and deriving from IShowable, 
    /// the window will be present to display itself to the player. If it is
    /// based off a Canvas and IShowable, it will need to register itself.
    /// </summary>
    /// 
    /// <param name="window"></param>
    public static Window Show(Window window)
    {
        SceneSingleton<WindowManager>.Instance.ShowWindow(window);

        IShowable showable = window as IShowable;
        if (showable != null) showable.Show();

        return window;
    }


    /// <summary>
    /// Show a window. 
    /// </summary>
    /// 
    /// <param name="window"></param>
    public void ShowWindow(Window window)
    {
        Log.Debug("Showing Window: {0} - {1}", window.Name, window.Canvas);

        if (window.ClearStack)
        {
            switch (window.WindowMode)
            {
                case Window.Mode.Stack:
                    {
                        // Hides without focus processing; focus is handled once for the new window
                        // at the end of ShowWindow.
                        new List<Window>(m_stack).ForEach(w => Hide(w, false));
                    }
                    break;

                case Window.Mode.Overlay:
                    {
                        new List<Window>(m_overlayStack).ForEach(w => Hide(w, false));
                    }
                    break;

                case Window.Mode.Top:
                    {
                        new List<Window>(m_topStack).ForEach(w => Hide(w, false));
                    }
                    break;
            };
        }

        // Layering must come before activation so the canvas already has its camera and order when
        // it appears.
        UpdateWindowLayering(window);

        window.WindowRoot.SetActive(true);
        if (window.Animator)
        {
            window.Animator.enabled = true;
        }

        UpdateWindowStack();

        ProcessFocusLost(window);
    }


    /// <summary>
    /// Update the visibility of Windows stacked below overlays.
    /// </summary>
    private void UpdateWindowStack()
    {
        // Any overlay disables every stack window's canvas and animator; they come back only when
        // the overlay stack is empty.
        if (m_overlayStack.Count > 0)
        {
            for (int i = 0; i < m_stack.Count; i++)
            {
                Window window = m_stack[i];
                if (window.Canvas)
                {
                    window.Canvas.enabled = false;
                }

                if (window.Animator)
                {
                    window.Animator.enabled = false;
                }
            }
        }
        else if (m_overlayStack.Count == 0)
        {
            for (int i = 0; i < m_stack.Count; i++)
            {
                Window window = m_stack[i];
                if (window.Canvas)
                {
                    window.Canvas.enabled = true;
                }

                if (window.Animator)
                {
                    window.Animator.enabled = true;
                }
            }
        }
    }


    /// <summary>
    /// Hide a Window that is in the stack by name.
    /// </summary>
    /// 
    /// <param name="windowName"></param>
    public static void Hide(string windowName)
    {
        Window window = SceneSingleton<WindowManager>.Instance.m_windows.Find(w => w.Name == windowName);
        if (window)
        {
            Hide(window);
        }
    }


    /// <summary>
    /// Hide a window from the stack.
    /// </summary>
    /// 
    /// <param name="window"></param>
    public static void Hide(Window window, bool checkFocus = true)
    {
        // Scans all three stacks, so a window not in any stack still gets Hide and focus
        // processing.
        List<Window> stack = SceneSingleton<WindowManager>.Instance.m_stack;
        for (int i = 0; i < stack.Count; i++)
        {
            if (stack[i] == window)
            {
                stack.Remove(window);

                window.Hide();
                // Decrements the next stack order but never below the base plus remaining count;
                // e.g. base 10, one window left and counter 13 gives max(11, 2) = 11.
                SceneSingleton<WindowManager>.Instance.m_layer = Mathf.Max(s_layer + stack.Count, --SceneSingleton<WindowManager>.Instance.m_layer - s_layer);
                break;
            }
        }

        stack = SceneSingleton<WindowManager>.Instance.m_overlayStack;
        for (int i = 0; i < stack.Count; i++)
        {
            if (stack[i] == window)
            {
                stack.Remove(window);

                window.Hide();
                SceneSingleton<WindowManager>.Instance.m_overlayLayer = Mathf.Max(s_overlayLayer + stack.Count, --SceneSingleton<WindowManager>.Instance.m_overlayLayer - s_overlayLayer);
                break;
            }
        }

        stack = SceneSingleton<WindowManager>.Instance.m_topStack;
        for (int i = 0; i < stack.Count; i++)
        {
            if (stack[i] == window)
            {
                stack.Remove(window);

                window.Hide();
                SceneSingleton<WindowManager>.Instance.m_topLayer = Mathf.Max(s_topLayer + stack.Count, --SceneSingleton<WindowManager>.Instance.m_topLayer - s_topLayer);
                break;
            }
        }

        SceneSingleton<WindowManager>.Instance.UpdateWindowStack();

        if (checkFocus)
        {
            SceneSingleton<WindowManager>.Instance.ProcessFocusGained(window);
        }
    }


    /// <summary>
    /// Show a Popup by name.
    /// </summary>
    ///
    /// <param name="name"></param>
    public Popup ShowPopup(string name)
    {
        Popup popup = GetPopup(name);
        if (popup)
        {
            UpdatePopupLayering(popup);

            popup.WindowRoot.SetActive(true);
            if (popup.Animator)
            {
                popup.Animator.enabled = true;
            }

            IPopupOpener opener = popup as IPopupOpener;
            // Returns the popup only if the opener accepts; a popup with no opener is activated
            // and layered but null is returned.
            if (opener != null && opener.Open())
            {
                popup.Opened();
                return popup;
            }
        }

        return null;
    }


    /// <summary>
    /// Show a Popup by name with parameter.
    /// </summary>
    /// 
    /// <param name="name"></param>
    public Popup ShowPopup<T>(string name, T arg0)
    {
        Popup popup = GetPopup(name);
        if (popup)
        {
            UpdatePopupLayering(popup);

            popup.WindowRoot.SetActive(true);
            if (popup.Animator)
            {
                popup.Animator.enabled = true;
            }

            IPopupOpener<T> opener = popup as IPopupOpener<T>;
            if (opener != null && opener.Open(arg0))
            {
                popup.Opened();
                return popup;
            }
        }

        return null;
    }


    /// <summary>
    /// Show a Popup by name with callback parameter that will be in the Close event.
    /// </summary>
    /// 
    /// <param name="name"></param>
    /// <param name="callback"></param>
    public bool ShowPopup<T>(string name, T arg0, Action callback)
    {
        Popup popup = GetPopup(name);
        if (popup)
        {
            UpdatePopupLayering(popup);

            popup.WindowRoot.SetActive(true);
            if (popup.Animator)
            {
                popup.Animator.enabled = true;
            }

            IPopupOpener<T> opener = popup as IPopupOpener<T>;
            if (opener != null)
            {
                bool opened = opener.Open(arg0, callback);
                if (opened)
                {
                    popup.Opened();
                }

                return opened;
            }
        }

        return false;
    }


    /// <summary>
    /// Show a Popup by name with callback parameter that will be in the Close event.
    /// </summary>
    /// 
    /// <param name="name"></param>
    /// <param name="callback"></param>
    public bool ShowPopup<T>(string name, T arg0, Action<T> callback)
    {
        Popup popup = GetPopup(name);
        if (popup)
        {
            UpdatePopupLayering(popup);

            popup.WindowRoot.SetActive(true);
            if (popup.Animator)
            {
                popup.Animator.enabled = true;
            }

            IPopupOpener<T> opener = popup as IPopupOpener<T>;
            if (opener != null)
            {
                bool opened = opener.Open(arg0, callback);
                if (opened)
                {
                    popup.Opened();
                }

                return opened;
            }
        }

        return false;
    }


    /// <summary>
    /// Set the sorting order of a window so that it stacks on top.
    /// </summary>
    /// 
    /// <param name="window"></param>
    private void UpdateWindowLayering(Window window)
    {
        int layer = 0;
        window.Canvas.worldCamera = m_camera;
        window.Canvas.sortingLayerName = "UI";
        window.Canvas.planeDistance = 1;
        

        if (window.WindowMode == Window.Mode.Stack)
        {
            if (!m_stack.Contains(window))
            {
                layer = m_layer++;
                window.Canvas.sortingOrder = layer;

                m_stack.Add(window);
            }
        }
        else if (window.WindowMode == Window.Mode.Overlay)
        {
            if (!m_overlayStack.Contains(window))
            {
                layer = m_overlayLayer++;
                window.Canvas.sortingOrder = layer;

                m_overlayStack.Add(window);
            }
        }
        else if (window.WindowMode == Window.Mode.Top)
        {
            if (!m_topStack.Contains(window))
            {
                layer = m_topLayer++;
                window.Canvas.sortingOrder = layer;

                m_topStack.Add(window);
            }
        }


        if (window.CanvasChildren != null)
        {
            for (int i=0; i < window.CanvasChildren.Length; i++)
            {
                window.CanvasChildren[i].sortingLayerName = "UI";
                // Child canvases keep their authored order as an offset from the parent. Layer
                // stays 0 if the window was already stacked, and the order is then left as is.
                if (layer != 0)
                {
                    window.CanvasChildren[i].sortingOrder = GetChildOffset(window.CanvasChildren[i], window.CanvasChildren[i].sortingOrder) + layer;
                }
            }
        }
    }


    /// <summary>
    /// Set the sorting order of a popup so that it stacks on top.
    /// </summary>
    /// 
    /// <param name="window"></param>
    private void UpdatePopupLayering(Window window)
    {
        int layer = m_popupLayer++;
        window.Canvas.worldCamera = m_camera;
        window.Canvas.sortingLayerName = "UI";
        window.Canvas.sortingOrder = layer;
        window.Canvas.planeDistance = 1;

        if (window.CanvasChildren != null)
        {
            for (int i=0; i < window.CanvasChildren.Length; i++)
            {
                window.CanvasChildren[i].sortingLayerName = "UI";
                window.CanvasChildren[i].sortingOrder = GetChildOffset(window.CanvasChildren[i], window.CanvasChildren[i].sortingOrder) + layer;
            }
        }

        // Added on every call, even if the popup is already open, so repeated shows push it more
        // than once.
        m_popupStack.Add(window);
    }


    /// <summary>
    /// Get the authored sorting order of a child canvas, recording it on first use.
    /// </summary>
    private int GetChildOffset(UnityEngine.Object child, int current)
    {
        int offset;
        if (!m_childOffsets.TryGetValue(child, out offset))
        {
            offset = current;
            m_childOffsets.Add(child, offset);
        }
        return offset;
    }


    /// <summary>
    /// Close a Popup.
    /// 
    /// Note: Animations must reference WindowManager without parameters.
    /// </summary>
    /// 
    /// <param name="popup"></param>
    public void ClosePopup(Popup popup)
    {
        // Same floor rule as window hiding: with base 300, two popups open and counter 302, the
        // result is max(302, 1) = 302 before this popup is removed.
        m_popupLayer = Mathf.Max(s_popupLayer + m_popupStack.Count, --m_popupLayer - s_popupLayer);

        m_popupStack.Remove(popup);

        popup.WindowRoot.SetActive(false);
        if (popup.Animator)
        {
            popup.Animator.enabled = false;
        }
    }

    /// <summary>
    /// Close a Popup with a result.
    /// 
    /// Note: Animations must reference WindowManager without parameters.
    /// </summary>
    /// 
    /// <param name="popup"></param>
    /// <param name="result"></param>
    public void ClosePopup<T>(Popup popup, T result)
    {
        IPopupCloser<T> closer = popup as IPopupCloser<T>;
        if (closer != null)
        {
            closer.CloseWithResult(result);
        }
    }


    /// <summary>
    /// Find a popup by name.
    /// </summary>
    /// 
    /// <param name="name"></param>
    /// <returns></returns>
    private Popup GetPopup(string name)
    {
        for (int i = 0; i < m_popups.Count; i++)
        {
            // Exact, case-sensitive name match; the first match wins.
            if (m_popups[i].Name.Equals(name))
            {
                return m_popups[i];
            }
        }

        Log.Error("Can't find popup: {0}", name);
        return null;
    }


    /// <summary>
    /// Set the camera on all current windows.
    /// </summary>
    private void UpdateWindowCameras()
    {
        for (int i = 0; i < m_windows.Count; i++)
        {
            if (m_windows[i].Canvas)
            {
                m_windows[i].Canvas.worldCamera = m_camera;
            }
        }

        for (int i = 0; i < m_popups.Count; i++)
        {
            if (m_popups[i].Canvas)
            {
                m_popups[i].Canvas.worldCamera = m_camera;
            }
        }
    }


    /// <summary>
    /// Notify windows that they have lost focus, window fullscreen determines which
    /// get notified.
    /// </summary>
    /// 
    /// <param name="window"></param>
    private void ProcessFocusLost(Window window)
    {
        // Only overlays and fullscreen stack windows take focus from others; top windows and
        // non-fullscreen stack windows never do.
        if (window.WindowMode == Window.Mode.Overlay || (window.WindowMode == Window.Mode.Stack && window.IsFullscreen))
        {
            m_stack.ForEach(w =>
                {
                    if (w != window) w.OnFocusLost();
                });

            m_overlayStack.ForEach(w =>
                {
                    if (w != window) w.OnFocusLost();
                });
        }

        window.OnFocusGained();
    }


    /// <summary>
    /// Notify windows that they have gained focus, window fullscreen determines which
    /// get notified.
    /// </summary>
    /// 
    /// <param name="window"></param>
    private void ProcessFocusGained(Window window)
    {
        if (window.WindowMode == Window.Mode.Overlay || (window.WindowMode == Window.Mode.Stack && window.IsFullscreen))
        {
            m_stack.ForEach(w =>
                {
                    if (w != window) w.OnFocusGained();
                });

            m_overlayStack.ForEach(w =>
                {
                    if (w != window) w.OnFocusGained();
                });
        }

        // Mirror of ProcessFocusLost: the hidden window itself is told it lost focus, others
        // regain it only when the hidden one was an overlay or fullscreen stack window.
        window.OnFocusLost();
    }
}
