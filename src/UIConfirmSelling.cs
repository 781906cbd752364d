/*
 * Confirmation shown before selling an artefact. It fills in the name, icon and selling cost, then
 * opens through the base Show, so the yes callback receives the artefact.
 */
using UnityEngine;
using Definitions;
using MelriLor.Core;
using UnityEngine.UI;

public class UIConfirmSelling : UIConfirm<Artefact> {

	public Text Name;
	public UIArtefactFrame ArtefactFrame;
	public Text Message;
	public ButtonSellPopulator SellPopulator;

	public override void Show(System.Action<Artefact> yes, System.Action<Artefact> no, Artefact data)
	{	
		Name.text = Singleton<Localization>.Instance.Translate(data.Definition.Identifier);
		ArtefactFrame.Init(data.Definition);
		SellPopulator.Populate(data.Definition.SellingCost);

		// string.Format with no arguments returns the text unchanged, so this message is not
		// translated.
		Message.text = string.Format("are you sure you want to sell?");		
		base.Show(yes, no, data);
	}
}
