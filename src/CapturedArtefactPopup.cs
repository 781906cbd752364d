/*
 * Window that shows a captured artefact with its sell price and lets the player sell it after a
 * confirmation. Show stores the artefact and fills the view; UISell opens the confirm dialog,
 * whose yes callback starts a server sell request that goes back on success.
 */
using System.Collections;
using MelriLor.Core;
using UnityEngine;

public class CapturedArtefactPopup : Window, IShowable<Artefact>
{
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

	public void Show(Artefact artefact)
	{
		// A null artefact leaves the window unpopulated.
		if (artefact != null)
		{
			m_artefact = artefact;

			Populate();
		}
	}

	private void Populate()
	{
		var artefactSpriteResource = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier(m_artefact.Definition.Identifier);
		m_artefactLocator.Resource = artefactSpriteResource;

		m_animator.SetTrigger("Enter");

		m_artefactCapture.Populate(m_artefact.Definition);
		m_artefactPricePopulator.Populate(m_artefact.Definition.SellingCost);
	}

	public void OnNextButtonClicked()
	{
		WindowFlow.Trigger("Back");
	}

	private void OnArtefactSell()
	{
		StartCoroutine(SellArtefactRequest(m_artefact));
	}

	private IEnumerator SellArtefactRequest(Artefact artefact)
	{
		var request = MM.Online.Requests.Artefacts.Sell(artefact);
		yield return request;
		// On failure the popup stays open with no further handling here.
		if (request.IsSuccessful)
		{
			WindowFlow.Trigger("Back");
		}
	}

	public void UISell()
	{
		m_confirmSelling.Show(SellYes,SellNo,m_artefact);
	}

	void SellYes(Artefact artefact)
	{
		OnArtefactSell();
	}

	void SellNo(Artefact artefact)
	{
	}
}
