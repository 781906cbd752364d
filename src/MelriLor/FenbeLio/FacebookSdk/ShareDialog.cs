/*
 * Shows a popup with one button per invite provider that the GetSocial instance held by
 * SocialShareManager reports as supported. Open fills the buttons first and then activates the
 * popup object, so the labels are set before the popup appears.
 */
using UnityEngine;
using GetSocialSdk.Core;
using MelriLor.Core;
using MM.Online;
using UnityEngine.UI;

namespace MelriLor.FenbeLio.FacebookSdk
{
    public class ShareDialog : Popup, IPopupOpener
    {
        #region Fields/Properties

        [SerializeField]
        private UberButton[] m_Buttons;

        [SerializeField]
        private GameObject m_Popup;

        #endregion
        #region Public methods

        public bool Open()
        {
            Populate();
            m_Popup.SetActive(true);
            return true;
        }

        #endregion
        #region Private methods

        private void Populate()
        {
            GetSocial getSocial = Singleton<SocialShareManager>.Instance.getSocial;

            string[] providers = getSocial.GetSupportedInviteProviders();

            foreach (UberButton button in m_Buttons) {
                button.gameObject.SetActive(false);
            }

            // Buttons and providers are matched by position; with 5 providers and 3 buttons only
            // the first three providers get a button, and with 2 providers the third button stays
            // hidden from the reset loop above.
            int l = 0;
            foreach (string platform in providers)
            {
                if(l < m_Buttons.Length)
                {
                    m_Buttons[l].gameObject.SetActive(true);

                    m_Buttons[l].GetComponentInChildren<LocalizeText>().Value = platform;
                }
                l += 1;
            }
        }

        #endregion
    }
}
