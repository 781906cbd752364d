/*
 * Plays an intro animation when shown and returns to the Map window from either button. The portal
 * button sets GachaPortal.OpenGachaFromMap first.
 */
using System.Collections;
using MelriLor.Core;
using UnityEngine;

public class GachaUpsellPopulator : MonoBehaviour
{
    [SerializeField] private Animator m_Animator;

    /// <summary>
    /// Cleared on enable and set by OnOutroFinished.
    /// </summary>
    private bool m_OutroFinished;

    private void OnEnable()
    {
        m_Animator.SetBool("GachaUpsellIntro", true);
        m_OutroFinished = false;
    }

    private void OnDisable()
    {
    }

    public void OnOutroFinished(string param)
    {
        m_OutroFinished = true;
    }

    private IEnumerator PlayAnim(System.Action windowChange)
    {
        m_Animator.SetBool("GachaUpsellOutro", true);

        return new WaitUntil(() =>
        {
            return true;
        });
    }


	public void NoThanksClicked()
	{

		Singleton<WindowFlow>.Instance.Trigger("Map");

	}

	public void GoToPortalClicked()
	{
        // Set before the Map trigger, so the flag is already in place when the window changes.
        GachaPortal.OpenGachaFromMap = true;
        Singleton<WindowFlow>.Instance.Trigger("Map");
   }
}
