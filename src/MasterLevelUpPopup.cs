/*
 * Popup for a new master level. Open shows the level number and the current user's name, records
 * the level-up in tracking, and shows an unlock line when the level's unlock translation allows
 * it. MasterLevelUpContext only carries the level reached.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

public class MasterLevelUpContext
{
    public MasterLevelUpContext(int level)
    {
        LevelUnlocked = level;
    }

    public int LevelUnlocked { get; set; }
}

public class MasterLevelUpPopup : Popup<MasterLevelUpContext>
{
    [SerializeField]
    private Text m_levelNumber;

    [SerializeField]
    private Text m_masterName;

    [SerializeField]
    private GameObject m_unlockContainer;

    [SerializeField]
    private Text m_unlockText;

    private MasterLevelUpContext m_context;

    public override bool Open(MasterLevelUpContext context)
    {
        m_context = context;

        m_levelNumber.text = context.LevelUnlocked.ToString();

        var userService = CoreObjectManager.ServiceManager.GetService<UserService>();
        var user = userService.CurrentUser;
        m_masterName.text = user.Name;

        Tracking.MasterLevelUp(context.LevelUnlocked);

        var key = Localization.Instance.Translate("MASTER_LEVEL_UNLOCK_" + context.LevelUnlocked);

        // The key is built from the level, e.g. level 7 reads MASTER_LEVEL_UNLOCK_7. A result
        // containing "#" sets Unlocks to 0 and leaves the unlock text as it was, and any other
        // result is shown with Unlocks 1.
        if (key.Contains("#"))
        {
            Animator.SetInteger("Unlocks", 0);
        }
        else
        {
            Animator.SetInteger("Unlocks", 1);
            m_unlockText.text = key;
        }

        m_animator.SetTrigger("MasterLevelAppear");
        m_animator.SetBool("MasterLevelNext", true);
        return true;
    }

    
    public void OnCloseUI()
    {
        Close();
    }
}
