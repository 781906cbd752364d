/*
 * Drives an alliance search list. Each edit of the input field stores the text as the keyword and
 * starts a search coroutine, and its results replace the list with one instantiated template row
 * per alliance. Each row is given this screen, and ApplyRequestSend takes a row and sends a join
 * request for that row's alliance. On success it opens the alliance hub. The keyword field keeps
 * its value across disable and is written back into the input on enable.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using MM.Online;
using MM.Online.Requests;

/*

    controller script 
    populate alliance info when join search is requested

 */

public class AllianceJoinSearchScreen : MonoBehaviour {
    
    private ScreenManager m_screenManager;

    [Header("UI")]
    [SerializeField]
    private GameObject m_allianceResultTemplate;
    [SerializeField]
    private GameObject m_contentNode;
    [SerializeField]
    private InputField m_inputField;

    private string m_searchKeyword = string.Empty;

    /// <summary>
    /// Clears old results and subscribes to text edits; each later edit fires a search
    /// through the listener.
    /// </summary>
    void OnEnable() {
        ClearList();
         m_screenManager = GetComponent<ScreenManager>();

        m_inputField.onValueChanged.AddListener(OnTextEdited);

        // Restores the last keyword. The listener is attached first, so if this assignment changes
        // the field text it also starts a search.
        m_inputField.text = m_searchKeyword;
    }
    void OnDisable() {
        m_inputField.onValueChanged.RemoveListener(OnTextEdited);
    }
    private System.Collections.IEnumerator SearchForAlliance() {
        JoinSearchRequest request = AllianceRequest.SearchAllianceByKeyword(m_searchKeyword);
        yield return request;

        // A failed search leaves the rows already shown in place.
        if(request.IsSuccessful) {
            // Each returned entry is copied into a fresh Alliance through SyncFrom before display.
            PopulateContent(request.Alliances.ConvertAll(serverAlliance => { Alliance alliance = new Alliance(); alliance.SyncFrom(serverAlliance); return alliance; }));
        }
    }

    /// <summary>
    /// Each keystroke starts its own coroutine, so searches can overlap. The one that finishes last
    /// decides the rows, because each populate clears the list first.
    /// </summary>
    private void OnTextEdited(string value) {
        m_searchKeyword = value;
        SearchButtonPressed();
    }

    void PopulateContent(List<Alliance> alliances) {

        ClearList();

        foreach (Alliance alliance in alliances ) {
            GameObject allianceResult = Instantiate<GameObject>(m_allianceResultTemplate);
            // Passing false keeps the template's local layout values instead of its world position
            // under the content node.
            allianceResult.transform.SetParent(m_contentNode.transform, false);

            AllianceSearchEntry entry = allianceResult.gameObject.GetComponent<AllianceSearchEntry>();
            entry.Populate(this, alliance);
        }
    }

    public void SearchButtonPressed() {
        StartCoroutine(SearchForAlliance());
    }

    public void ApplyRequestSend(AllianceSearchEntry entry) {
        StartCoroutine(JoinRequestHandle(entry));
        // The row is marked applied as soon as the request starts, before the server answers, and
        // nothing here resets it on failure.
        entry.SetApplied();
    }

    System.Collections.IEnumerator JoinRequestHandle(AllianceSearchEntry entry) {

        AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();
        AsyncMMOperation<ServerResponse> operation = allianceService.JoinAlliance(entry.Alliance.Id);
        yield return operation.Wait();

        if (operation.IsSuccessful) {
            WindowFlow.Instance.Trigger("AllianceHub");
        }
    }

    void OnFindAllianceComplete(bool success, List<Alliance> alliances) {

        if (success) {
            PopulateContent(alliances);
        }
    }

    void ClearList() {

        // Walks the direct children of the content node's transform and destroys each one,
        // skipping the screen's own object if it sits among them.
        foreach (Transform child in m_contentNode.GetComponentInChildren<Transform>()) {
            if (child != transform) {
                DestroyObject(child.gameObject);
            }
        }
    }
}
