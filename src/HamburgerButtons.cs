/*
 * Handles the menu buttons. Each time the panel is enabled, it sets the store and gacha buttons
 * from feature flags, marks the static HamburgerActive flag and collapses the chat button;
 * disabling clears the flag. Selections route through WindowFlow triggers, an external URL, or the
 * platform achievements UI.
 */
using UnityEngine;
using MelriLor.Core;
using MM.Online;

public class HamburgerButtons : MonoBehaviour
{
    [SerializeField]
    public GameObject StoreButton;

    [SerializeField]
    public GameObject GachaButton;

    [SerializeField]
    public UIChatButton ChatButton;

    [SerializeField]
    private GameObject m_gameCenterButton;

    [SerializeField]
    private GameObject m_googlePlayButton;

    public static bool HamburgerActive = false;

    void Awake()
    {
        // Awake fixes which sign-in button is visible, independently of later enables.
        m_gameCenterButton.SetActive(false);
        m_googlePlayButton.SetActive(true);
    }

    void OnEnable()
    {
        StoreButton.SetActive(NUF.IAPEnabled());
        GachaButton.SetActive(NUF.PortalEnabled());
        HamburgerActive = true;
        ChatButton.Collapse();
    }

    void OnDisable()
    {
        HamburgerActive = false;
    }

    public void OnSettingsMenuSelect()
    {
        Singleton<WindowFlow>.Instance.Trigger("Settings");
    }

    public void OnStoreSelect()
    {
        // The context records the menu as the screen the store was opened from.
        var context = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.Hamburguer);
        Singleton<WindowFlow>.Instance.Trigger<StoreScreenContext>("Store", context);
    }

    public void OnFAQMenuSelect()
    {
        Application.OpenURL("http://faq.example/customer/en/portal/topics/971858-shadow-wars/articles");
    }

    public void OnInboxMenuSelect()
    {
        Singleton<WindowFlow>.Instance.Trigger("Inbox");
    }

    public void OnAchievementsClicked()
    {
        if (Social.localUser.authenticated)
            Social.ShowAchievementsUI();
        else
        {
            // Without an authenticated user, a spinner covers the sign-in attempt and is destroyed
            // in the callback on both outcomes; a failure shows a localized error popup instead of
            // the achievements.
            var loading = PopupManager.CreateLoadingSpinner(null);
            PlatformServices.Instance.Authenticate((success) =>
            {
                Destroy(loading);

                if (success)
                    Social.ShowAchievementsUI();
                else
                {
                    //show error
                    string message = Localization.Instance.Translate("SOCIAL_SIGNIN_GOOGLEPLAY_ACHIEVEMENTS");
                    var popUpDialog = new ErrorContext(
                        message,
                        "OK",
                        null,
                        ButtonType.Normal, ButtonType.Normal, "ERROR", ErrorContext.ButtonDetails.None);

                    SceneSingleton<ErrorPopup>.Instance.Show(popUpDialog);
                }
            });
        }
    }
}
