/*
 * Scene-wide popup offering to revive a monster for a price. Open fills it from the monster and
 * sets Decision to Deciding. UIAccept sends a revive request and sets Accepted only on success,
 * while UICancel sets Cancelled; both of these close the canvas.
 */
using UnityEngine;
using System.Collections;
using MelriLor.Core;

public class RevivePopup : SceneSingleton<RevivePopup> {

	public enum UserDecision
	{
		Deciding,
		Accepted,
		Cancelled,
	}

	public Canvas Canvas;

	public UserDecision Decision ;

	public ButtonPricingPopulator m_healPricing;
	public UberButton AcceptButton;
	public UberButton CancelButton;
	public TotalCurrencyPopulator TotalHealthPopulator;

	public UnityEngine.UI.Text HealthPotionValue;

	public ElementalColouring ElementalColouring;
	public GameObjectResourceLoader MonsterLogo;
	public UnityEngine.UI.Text Description;

	private Monster m_monster;

	public void Open(Monster monster) 
	{
		m_monster = monster;

		Canvas.gameObject.SetActive(true);

		Decision = UserDecision.Deciding;

		var graphics = monster.Definition.Payload.GetGraphics(monster.Definition);

		ElementalColouring.CurrentElement = monster.Element.Identifier;
		MonsterLogo.Resource = graphics.MonsterLogo;

		Description.text = Singleton<Localization>.Instance.TranslateWithParameter(
			"REVIVE_DESC",
			monster.Definition.LocalizedNameWithColour
		);

		string pricingType = "";
		string pricingAmount = "";
		int quantity = 0;
		// Fills the price key and unit count from the monster's max health; if it sets nothing,
		// the empty type and zero quantity stay.
		MonsterBoost.GetRequiredRevivePricing((int)monster.Health.MaxHealth, ref pricingAmount, ref pricingType,ref quantity); 
		// Both buttons are reset (accept to CTA, cancel to Normal) so a previous Loading or Inactive state does not carry
		// over.
		m_healPricing.PricingButtonType = AcceptButton.ButtonState = ButtonType.CTA;
		CancelButton.ButtonState = ButtonType.Normal;
		// Set after PricingButtonType so the refresh each setter triggers already uses CTA as the
		// affordable state.
		m_healPricing.PriceType = pricingType;
		m_healPricing.PriceQuantity = quantity;

		// check if the total cost of potions is 0 then hide the item
		m_healPricing.gameObject.SetActive(quantity > 0 || m_healPricing.RequiresPremiumCurrency);

		var monsterDefinition = PricingDatabase.Instance.GetDefinition(pricingType);
		TotalHealthPopulator.UpdateTotalCurrency(monsterDefinition);
	}

	public void UIAccept() {
		StartCoroutine(ServerReviveRoutine());
	}

	private IEnumerator ServerReviveRoutine() {
		// Marks both buttons busy while the request is in flight.
		AcceptButton.ButtonState = ButtonType.Loading;
		CancelButton.ButtonState = ButtonType.Inactive;

		var request = MM.Online.Battle.BattleRevive((int)m_monster.Health.MaxHealth);
		yield return request;
		if (request.IsSuccessful) {
			Decision = UserDecision.Accepted;

			Close();
		} else {
			// On failure both buttons return to their open states and the coroutine waits for the
			// error popup, with Decision still Deciding.
			AcceptButton.ButtonState = ButtonType.CTA;
			CancelButton.ButtonState = ButtonType.Normal;

			yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(request);
		}
	}

	public void UICancel() {
		Decision = UserDecision.Cancelled;

		Close();
	}

	private void Close() {
		Canvas.gameObject.SetActive(false);
	}
}
