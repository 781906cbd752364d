/*
 * One black market offer slot. Populate stores the slot id, purchase flag and reward definition,
 * fills the price and reward views, and adds level and passive text for artefacts. Buy checks
 * affordability, then sends a purchase request behind a blocker screen. On success it marks the
 * slot purchased and shows the evolution or captured-artefact popup in turn. The buy button's
 * state follows wallet updates while the offer is enabled.
 */
using System;
using System.Collections;
using Definitions;
using MM.Online;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIBlackMarketOffer : MonoBehaviour
{
    [SerializeField]
    private UberButton m_uber = null;

    [SerializeField]
    private ButtonPricingPopulator m_cost = null;

    [SerializeField]
    private Text m_requiredLevel = null;

    [SerializeField]
    private Text m_artefactDescription = null;

    [SerializeField]
    private RewardPopulator m_reward = null;

    [SerializeField]
    private GameObject m_available = null;

    [SerializeField]
    private GameObject m_purchased = null;

    private string m_slotId;
    private bool m_alreadyPurchased;
    private RewardDefinition m_rewardDefinition;

    /// <summary>
    /// A reward counts as an artefact when it carries a non-empty artefact identifier.
    /// </summary>
    private bool isArtefact => !string.IsNullOrEmpty(m_rewardDefinition.ArtefactIdentifier);
    private bool isShard => m_rewardDefinition.MonsterShards > 0 || m_rewardDefinition.MonsterRandomShards > 0;

    private void OnEnable()
    {
        PlayerState.Instance.Wallet.WalletUpdated += RefreshButtonState;
    }

    private void OnDisable()
    {
        PlayerState.Instance.Wallet.WalletUpdated -= RefreshButtonState;
    }

    private void RefreshButtonState()
    {
        // Only an unaffordable non-premium price greys the button out. An unaffordable premium
        // price stays a call to action, and BuyRoutine sends that case to the store.
        if (!m_cost.CanAfford && !m_cost.RequiresPremiumCurrency)
        {
            m_uber.ButtonState = ButtonType.Inactive;
        }
        else
        {
            m_uber.ButtonState = ButtonType.CTA;
        }
    }

    public void Populate(string slotId, bool alreadyPurchased, PricingDefinition pricingDefinition, RewardsManifest.Reward reward, RewardDefinition rewardDefinition)
    {
        m_slotId = slotId;
        m_alreadyPurchased = alreadyPurchased;
        m_rewardDefinition = rewardDefinition;

        m_cost.Populate(pricingDefinition, 1);
        m_reward.Populate(reward);

        if (isArtefact == true)
        {
            // The artefact is looked up by the reward's Name to get its level restriction and
            // passive skill text.
            ArtefactDefinition artefactDefinition = MonstersDatabase.Instance.GetArtefact(reward.Name);

            m_requiredLevel.text = Localization.Instance.TranslateWithParameter("A_MIN_LEVEL", artefactDefinition.LevelRestriction);
            m_artefactDescription.text = SkillDescriptionPopulator.GetPassiveDescription(artefactDefinition.PassiveSkillDefinition, null, null);
        }

        // The purchased state is set before the button state, so a slot that is already bought
        // shows its purchased view at once.
        SetPurchasedState();
        RefreshButtonState();
    }

    private void SetPurchasedState()
    {
        m_available.SetActive(!m_alreadyPurchased);
        m_purchased.SetActive(m_alreadyPurchased);
    }

    public void Buy()
    {
        StartCoroutine(BuyRoutine());
    }

    private IEnumerator BuyRoutine()
    {
        if (m_cost.CanAfford)
        {
            m_uber.ShowLoading();
            SceneSingleton<RequestBlockerScreen>.Instance.Show();
            BlackMarketPurchaseRequest request = BlackMarket.Purchase(m_slotId);
            yield return request;
            SceneSingleton<RequestBlockerScreen>.Instance.Hide();
            m_uber.HideLoading();

            if (request.IsSuccessful == true)
            {
                // The slot is marked purchased locally from the request result, without reloading
                // the market.
                m_alreadyPurchased = true;
                SetPurchasedState();

                if (request.Monster != null)
                {
                    MonsterDefinition monster = PlayerState.Instance.Monsters.Find((m) => m.MonsterIdentifier == request.Monster.Type);

                    if (monster != null)
                    {
                        // A reward with no monster identifier gives random shards. Otherwise it
                        // gives the shards for that monster. For example, an empty identifier with
                        // MonsterRandomShards = 10 passes 10 to the evolution popup.
                        int shards = (string.IsNullOrEmpty(m_rewardDefinition.MonsterIdentifier) == true) ?
                            m_rewardDefinition.MonsterRandomShards :
                            m_rewardDefinition.MonsterShards;
                        MonsterEvolutionContext evoContext = new MonsterEvolutionContext(monster, shards);
                        State state = WindowFlow.Instance.Trigger("MonsterEvolutionPopup", evoContext);

                        // The coroutine waits until the popup becomes active and then until it
                        // exits, so a following artefact popup does not open over it.
                        yield return new WaitUntil(() => WindowFlow.Instance.ActiveState == state);
                        yield return new WaitUntil(() => state.StateHasExited);
                    }
                }

                if (request.Artefact != null)
                {
                    Artefact artefact = PlayerState.Instance.Artefacts.Find((a) => a.Definition.Identifier == request.Artefact.ArtefactIdentifier);

                    if (artefact != null)
                    {
                        State state = WindowFlow.Instance.Trigger("CapturedArtefact", artefact);

                        yield return new WaitUntil(() => WindowFlow.Instance.ActiveState == state);
                        yield return new WaitUntil(() => state.StateHasExited);
                    }
                }
            }
        }
        else
        {
            // When the price can't be afforded, the store opens with an out-of-resource context
            // instead of sending a request.
            StoreScreenContext context = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
            WindowFlow.Instance.Trigger("Store", context);
        }
    }
}
