/*
 * A map window that adds a cloud-conflict checker to itself and runs it, along with the
 * cross-promo singleton, while the object is enabled. Gaining or losing focus also starts or stops
 * the checker. It also shows or hides the children named nodes and Buildings under each child of
 * the Regions object found under MapRoot.
 */
using UnityEngine;
using MelriLor.Core;

public class MapWindowScene : Window
{
    public GameObject MapRoot;

    CloudConflictChecker m_cloudConflictChecker;
    string m_regionsStr = "Regions";
    string m_nodesStr = "nodes";
    string m_buildingsStr = "Buildings";

    /// <summary>
    /// Created in Awake so it exists before OnEnable and the focus callbacks use it.
    /// </summary>
    void Awake() {
        m_cloudConflictChecker = gameObject.AddComponent<CloudConflictChecker>();
    }

    void OnEnable()
    {
        m_cloudConflictChecker.StartCloudConflictCheck();
        Singleton<MelriLor.CrossPromo.CrossPromo>.Instance.Resume();
    }

    void OnDisable()
    {
        m_cloudConflictChecker.StopCloudConflictCheck();
        Singleton<MelriLor.CrossPromo.CrossPromo>.Instance.Pause();
    }

    public override void OnFocusGained()
    {
        base.OnFocusGained();
        ToggleShowHide(true);
        m_cloudConflictChecker.StartCloudConflictCheck();
    }

    public override void OnFocusLost()
    {
        base.OnFocusLost();
        ToggleShowHide(false);
        m_cloudConflictChecker.StopCloudConflictCheck();
    }

    /// <summary>
    /// Does nothing without a MapRoot; a region that lacks either named child is skipped by
    /// ToggleGameObjectActive.
    /// </summary>
    protected void ToggleShowHide(bool show)
    {
        if (MapRoot != null)
        {
            Transform regionsTrans = MapRoot.transform.FindChild(m_regionsStr);
            for (int i = 0; i < regionsTrans.childCount; i++)
            {
                ToggleGameObjectActive(regionsTrans.GetChild(i), m_nodesStr, show);
                ToggleGameObjectActive(regionsTrans.GetChild(i), m_buildingsStr, show);
            }
        }
    }

    protected void ToggleGameObjectActive(Transform parent, string goName, bool active)
    {
        Transform child = parent.FindChild(goName);
        if (child == null) return;
        child.gameObject.SetActive(active);
    }
}
