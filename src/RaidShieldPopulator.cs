/*
 * Fills the raid shield panel each time it is enabled, and only when PlayerState reports an active
 * shield. It sets the timer to the shield's end date. When a member bought the shield, it shows
 * that member's henchman portrait and alias. It then starts a coroutine that waits for the timer
 * to finish and tells the hub the shield expired. An inactive shield leaves the panel untouched.
 */
using MM;
using MelriLor.Core;
using MelriLor.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RaidShieldPopulator : MonoBehaviour
{
    [SerializeField]
    private SmartText m_shieldPlayerName;
    [SerializeField]
    private TextTimer m_shieldTimer;
    [SerializeField]
    private GameObjectResourceLoader m_avatarLoader;
    [SerializeField]
    private AllianceHUBScreen m_hubScreen;

    private const string VIP_TAG = "<img=vip/>";

    private void OnEnable()
    {
        Populate();
    }

    public void Populate()
    {
        var shield = Singleton<PlayerState>.Instance.Alliance.RaidShield;

        if(shield.ShieldActive)
        {
            m_shieldTimer.Expires = shield.ShieldPurfiyEndDate;

            // The avatar and name are shown only for a shield bought by a member, and hidden
            // otherwise.
            m_avatarLoader.gameObject.SetActive(shield.IsPurchasedByMember);
            m_shieldPlayerName.gameObject.SetActive(shield.IsPurchasedByMember);

            if(shield.IsPurchasedByMember)
            {
                // The buyer is looked up in the alliance roster by id. The next line dereferences
                // the result, so the member must be in the roster.
                var shieldPurifyMember = Singleton<PlayerState>.Instance.Alliance.GetMemberWithID(shield.ShieldPurchaseMember.MemberFenbelioId);

                Definitions.MonsterDefinition henchmanDefinition;
                // The henchman's monster definition supplies the graphics that hold the avatar
                // portrait.
                shieldPurifyMember.Henchman.CreateDefinition(out henchmanDefinition);

                m_avatarLoader.Resource = henchmanDefinition.Payload.GetGraphics(henchmanDefinition).AvatarPortrait;

                // Shows the alias, with the VIP tag appended for a VIP buyer. A null alias gives
                // empty text.
                m_shieldPlayerName.text = shield.ShieldPurchaseMember.MemberAlias != null ? string.Format("{0}{1}", shield.ShieldPurchaseMember.MemberAlias, shield.ShieldPurchaseMember.MemberIsVIP ? string.Format("{0}", VIP_TAG) : string.Empty) : string.Empty;
            }
            // Only an active shield starts this wait, so OnShieldExpired is reached only after a
            // shield shown here runs out.
            StartCoroutine(WaitForShieldTimer());
        }
    }

    private IEnumerator WaitForShieldTimer()
    {
        yield return new WaitUntil(()=> { return m_shieldTimer.Finished; });

        m_hubScreen.OnShieldExpired();
    }
}
