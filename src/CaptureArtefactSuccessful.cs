/*
 * Successful artefact capture screen. On enable it takes the artefact from the gacha context if
 * that context holds one, otherwise from battle results, then shows its sprite, details and sell
 * price. Selling goes through a confirmation popup. Confirming sends a sell request and exits only
 * when the request succeeds, while declining exits straight away.
 */
using UnityEngine;
using System.Collections;
using System;
using Definitions;
using System.Collections.Generic;

public class CaptureArtefactSuccessful : MonoBehaviour {

    [SerializeField]
    private SpriteResourceLoader m_artefactLocator;
    [SerializeField]
    private UIArtefactCapture m_artefactCapture;
    [SerializeField]
    private WindowScene m_context;
    [SerializeField]
    private ButtonSellPopulator m_artefactPricePopulator;

    [SerializeField]
    private UIConfirmSelling m_confirmSelling;

    private Artefact m_artefact;

    public event Action<Artefact> Selling = a => { };

    private void OnEnable()
    {
        if (GachaContext.Exists && GachaContext.Instance.Artefact != null)
        {
            m_artefact = GachaContext.Instance.Artefact;
            Populate();
            // The gacha context is destroyed once read, so a later enable without a new context
            // falls back to battle results.
            Destroy(GachaContext.Instance);
            return;
        }
        if (BattleResults.Exists)
        {
            var battleResults = BattleResults.Instance;
            if (battleResults.CapturedArtefact != null)
            {
                m_artefact = battleResults.CapturedArtefact;
                Populate();
            }
        }
    }

    private void Populate()
    {
        var spriteResource = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier(m_artefact.Definition.Identifier);
        m_artefactLocator.Resource = spriteResource;

        m_context.Animator.SetTrigger("Enter");
        m_artefactCapture.Populate(m_artefact.Definition);
        m_artefactPricePopulator.Populate(m_artefact.Definition.SellingCost);
    }

    public void OnNextButtonClicked()
    {
        WindowFlow.Instance.Trigger("Exit");
    }

    private void OnArtefactSell()
    {
        StartCoroutine(SellArtefactRequest(m_artefact));
    }
    private IEnumerator SellArtefactRequest(Artefact artefact)
    {
        var request = MM.Online.Requests.Artefacts.Sell(artefact);

        yield return request;

        // An unsuccessful sell triggers nothing, so the screen stays open.
        if (request.IsSuccessful == true)
        {
            WindowFlow.Instance.Trigger("Exit");
        }
    }

    public void UISell()
    {
        // Both callbacks ignore their artefact argument, and the sell path uses m_artefact
        // instead.
        m_confirmSelling.Show(SellYes, SellNo, m_artefact);
    }

    private void SellYes(Artefact artefact)
    {
        OnArtefactSell();
    }

    private void SellNo(Artefact artefact)
    {
        WindowFlow.Instance.Trigger("Exit");
    }
}
