/*
 * Confirmation shown before moving an equipped artefact to another monster. It fills in the
 * artefact's name and icon and a message built from the current owner's name and the new owner's
 * name, then opens through the base Show.
 */
using UnityEngine;
using Definitions;
using MelriLor.Core;
using UnityEngine.UI;

public class UIConfirmArtefactChange : UIConfirm<Artefact> {

	public Text Name;
	public Text Message;
	public UIArtefactFrame ArtefactFrame;
	public string NewOwner;

	public void Show(System.Action<Artefact> yes, System.Action<Artefact> no, Artefact data, string equipInto)
	{
		Name.text = Singleton<Localization>.Instance.Translate(data.Definition.Identifier);
		ArtefactFrame.Init(data.Definition);
		// data.MonsterDefinition is read without a check, so callers must pass an artefact that
		// already has an owner.
		Message.text = Singleton<Localization>.Instance.TranslateWithParameter("A_UNEQUIP_MSG", data.MonsterDefinition.LocalizedNameWithColour, equipInto);
		base.Show(yes, no, data);
	}
}
