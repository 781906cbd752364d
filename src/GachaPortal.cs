/*
 * Plays the summon portal sequence for one monster, then routes to the matching follow-up popup.
 * GachaPortalLoader calls Play, which arms a one-shot click handler on the machine button. The
 * click starts Finish, which lights the element effect, triggers the animator and waits until
 * OnShowPopup has been called. After that it shows an evolution popup when the summon gave shards,
 * a two-step tutorial for one specific free-summoned monster, or else the new-monster popup.
 */
using System.Collections;

using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class GachaPortal : MonoBehaviour
{
    /// <summary>
    /// Static, so the value crosses windows: GachaMonsterPopulator sets it before triggering the
    /// GachaPortal window.
    /// </summary>
    public static bool SummonWasFree;
    public static bool OpenGachaFromMap;

    [SerializeField] private Animator m_animator;
    [SerializeField] private GameObject m_monsterLocator;
    [SerializeField] private Camera m_camera;
    [SerializeField] private Button m_gachaMachineButton;
    [SerializeField] private GameObject[] m_elementEffects;
    [SerializeField] private GameObject[] m_hideObjects;
    private Definitions.MonsterDefinition m_monster;
    /// <summary>
    /// Reset in Play, set by OnShowPopup and polled by Finish.
    /// </summary>
    private bool m_showPopup;

    [Header("NUF")]
    public TutorialStep m_stepAfterSummon1;
    public TutorialStep m_stepAfterSummon2;

    public void Play(Definitions.MonsterDefinition monster)
    {
        Funnel.Track("nuf_gacha_portal_start");
        m_showPopup = false;
        m_monster = monster;
        m_gachaMachineButton.onClick.AddListener(OnStartGacha);
    }

    public void OnStartGacha()
    {
        // Removed first, so repeated clicks cannot start Finish twice.
        m_gachaMachineButton.onClick.RemoveListener(OnStartGacha);        
        StartCoroutine(Finish());
    }

    public void OnTriggerElement()
    {
        // The element identifier's integer value picks the animator branch; Finish uses the same
        // value as the index into m_elementEffects.
        m_animator.SetInteger("GachaElement", (int)m_monster.Element.Identifier);
        m_animator.SetTrigger("EndGacha");
    }

    public void OnShowPopup(AnimatorWaitContext context)
    {
        m_showPopup = true;
    }

    private IEnumerator Finish()
    {
        // Only the effect whose index equals the element value is active. For example, value 2
        // turns on only m_elementEffects[2], and a value outside the array leaves all of them off.
        int selectedIndex = (int)m_monster.Element.Identifier;
        for (int i = 0; i < m_elementEffects.Length; ++i)
        {
            m_elementEffects[i].SetActive(i == selectedIndex);
        }

        m_animator.SetTrigger("StartGacha");

        Log.Debug("Waiting For Popup");

        yield return new WaitUntil(() =>
        {
            return m_showPopup;
        });

        Log.Debug("Showing Popup");


        GachaPortal.OpenGachaFromMap = true;

        Funnel.Track("nuf_gacha_portal_end");
     
        // Shards comes from the GachaContext that the summon request filled.
        if (Singleton<GachaContext>.Instance.Shards > 0)
        {
            for (int i = 0; i < m_hideObjects.Length; ++i)
            {
                m_hideObjects[i].SetActive(false);
            }

            MonsterEvolutionContext context = new MonsterEvolutionContext(m_monster, Singleton<GachaContext>.Instance.Shards);
            State state = Singleton<WindowFlow>.Instance.Trigger("MonsterEvolutionPopup", context);
            // Two-stage wait: first until the flow reports this state as active, then until it has
            // exited, so the sequence resumes only after the popup has been shown and closed.
            yield return new WaitUntil(() =>
            {
                return Singleton<WindowFlow>.Instance.ActiveState == state;
            });

            yield return new WaitUntil(() =>
            {
                return state.StateHasExited;
            });

            SceneSingleton<BootLoader>.Instance.Loading(false);
        }
        else if (SummonWasFree && NUF.SixthBattle() && m_monster.MonsterIdentifier == "MUMMY_HEALTH_EARTH_SUPPORTHEALER")
        {
            TutorialManager.ExecuteStep(m_stepAfterSummon1);
            // Each tutorial step waits one second, then waits until the tutorial view is no longer
            // showing.
            yield return new WaitForSeconds(1.0f);
            yield return new WaitUntil(() => { return !SceneSingleton<TutorialView>.Instance.Viewing; });
            TutorialManager.ExecuteStep(m_stepAfterSummon2);
            yield return new WaitForSeconds(1.0f);
            yield return new WaitUntil(() => { return !SceneSingleton<TutorialView>.Instance.Viewing; });

            ShowNewMonster();
        }
        else
        {
            ShowNewMonster();
        }
    }

    private void ShowNewMonster()
    {
        for (int i = 0; i < m_hideObjects.Length; ++i)
        {
            m_hideObjects[i].SetActive(false);
        }

        m_camera.enabled = false;

        NewMonsterContext popupContext = new NewMonsterContext(m_monster, true);
        Singleton<WindowFlow>.Instance.Trigger("CaptureMonsterSuccessful", popupContext);
    }
}
