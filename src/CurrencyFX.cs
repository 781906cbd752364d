/*
 * Scene singleton holding a currency icon prefab, container and canvas; DisableCanvas waits the
 * three-second animation time, then turns the canvas off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyFX : SceneSingleton<CurrencyFX>
{
    private const float ANIMATION_TIME = 3f;

    [SerializeField]
    private CurrencyIcon m_prefab;

    [SerializeField]
    private GameObject m_container;

    [SerializeField]
    private Canvas m_canvas;

    private Coroutine m_coroutine;

    public void Show(RewardsManifest.CurrencyType type, long amount)
    {
    }

    private IEnumerator DisableCanvas()
    {
        yield return new WaitForSeconds(ANIMATION_TIME);
        m_canvas.enabled = false;
    }
}
