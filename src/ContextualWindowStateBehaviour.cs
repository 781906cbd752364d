/*
 * Scene state that works with the first Window found among the loaded scene's root objects. After
 * the base load it wires that Window to the owning state's machine and registers it with the
 * WindowManager. Entering shows the window with a typed context. Exiting hides it and waits for
 * its animator to finish before the base exit runs. Unloading unregisters the window and clears
 * the cached references.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "States/Window Scene")]
public class ContextualWindowStateBehaviour<T> : SceneStateBehaviour, IAnimator, IEnterable<T>
{
    protected Animator m_windowAnimator;

    public Animator Animator
    {
        get { return m_windowAnimator; }
    }

    /// <summary>
    /// The loaded window (set after loading)
    /// </summary>
    protected Window m_windowScene;

    public override IEnumerator Load ()
    {
        yield return base.Load ();

        // Skipped when a window is already cached, so a repeated Load reuses it; Unload clears the
        // cache.
        if( !m_windowScene )
        {
            foreach( var go in m_scene.GetRootGameObjects () )
            {
                var windowScene = go.GetComponent<Window> ();
                if( windowScene )
                {
                    windowScene.WindowFlow = m_state ? m_state.Machine : null;
                    m_windowAnimator = windowScene.Animator;
                    m_windowScene = windowScene;

                    break;
                }
            }
        }

        if( m_windowScene )
        {
            SceneSingleton<WindowManager>.Instance.Register ( m_windowScene );
        }
    }

    public override IEnumerator Unload ()
    {
        if( m_windowScene )
        {
            SceneSingleton<WindowManager>.Instance.Unregister ( m_windowScene );
        }

        m_windowScene = null;
        m_windowAnimator = null;

        yield return base.Unload ();
    }

    /// <summary>
    /// Enter and show the scene
    /// </summary>
    public IEnumerator Enter ( T context )
    {
        yield return base.Enter ();

        if( m_windowScene )
        {
            WindowManager.Show<T> ( m_windowScene, context );
        }
    }

    public override IEnumerator Exit ()
    {
        if( m_windowScene )
        {
            WindowManager.Hide ( m_windowScene, true );
            var animator = m_windowScene.Animator;

            // Waits until the animator is destroyed or disabled. A window whose animator stays
            // enabled holds the exit here.
            yield return new WaitWhile
            (
                () => animator && animator.enabled
            );
        }

        yield return base.Exit ();
    }
}
