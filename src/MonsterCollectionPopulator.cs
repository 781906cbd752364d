/*
 * Builds a paged grid of monster portraits from the player's monsters. Init stores the filter and
 * summon flag, then Populate copies the list, derives the page count from the number of portrait
 * holders, clamps the current page, sorts, and creates portraits for the current page only. Paging
 * and filter changes clear the holders and rerun the same steps, so m_monsterPortraits tracks the
 * portraits of the page on screen. Portrait clicks and holds are re-raised as this component's own
 * events, and each portrait's disabled or status look is worked out from its monster when it is
 * created or refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Definitions;
using MelriLor;
using UnityEngine;
using UnityEngine.UI;

public class MonsterCollectionPopulator : MonoBehaviour
{
    /// <summary>
    /// Each event starts with an empty delegate, so raising it with no subscribers cannot throw a
    /// null reference.
    /// </summary>
    public event Action PortraitsCreated = delegate{ };
    public event Action<MonsterPortrait> PortraitClicked = delegate{ };
    public event Action<MonsterPortrait> PortraitHeld = delegate{ };

	/// <summary>
	/// The holder count sets the page size, and PopulateInventory indexes TapAndHolders with the
	/// same index, so TapAndHolders needs at least as many entries as PortraitHolders.
	/// </summary>
	public List<GameObject> PortraitHolders;
    public List<GameObject> TapAndHolders;
    public MonsterPortrait  MonsterPortaitPrefab;
    public GameObject SpinnerHolder;
    public Text PagingText;
    public GameObject PageLeftButton;
    public GameObject PageRightButton;

	private List<MonsterDefinition> m_allMonsters = new List<MonsterDefinition>();
	public List<MonsterDefinition> AllMonsters { get { return m_allMonsters; } }

	// Invoke Tutorial action when portraits are created
	[HeaderAttribute("NUF")]
	public TutorialStepSelectAttacker m_stepPressHoldToEvolve;
	public Transform m_ownerContainer;

    private MM.Online.PlayerService m_playerService;
    private List<MonsterPortrait> m_monsterPortraits = new List<MonsterPortrait>();
    /// <summary>
    /// Set by DetermineMaxPages and read when slicing a page out of m_allMonsters.
    /// </summary>
    private int m_maxMonstersPerPage;
    /// <summary>
    /// One-based, and it survives a repeat Init, where Populate clamps it to the new page count.
    /// </summary>
    private int m_currentPage = 1;
    private int m_numberOfPages = 1;
    private MonsterFilterData m_filterData;
    private bool m_showSummon;

    /// <summary>
    /// Destroys the portraits when the object is disabled; they are rebuilt by the next Init.
    /// </summary>
    void OnDisable()
    {
        ClearInventory();
    }

    public void Init(MonsterFilterData filterData, bool showSummon)
    {
        m_filterData = filterData;
        m_showSummon = showSummon;
        Populate(PlayerState.Instance.Monsters);
    }


    /// <summary>
    /// The order matters: the page count must exist before the page is clamped, and the sort must
    /// run before PopulateInventory because pages are sliced from m_allMonsters in its sorted
    /// order. The tutorial step fires at most once, guarded by its Executed flag.
    /// </summary>
    void Populate(List<MonsterDefinition> monsters)
    {
		ClearInventory();
        // Works on a copy, so the list passed in is not touched.
        m_allMonsters = monsters.ToList();
        DetermineMaxPages();
        // Example: on page 3 of 3, a filter that leaves 10 monsters with 8 holders gives 2 pages,
        // so the current page drops to 2.
        m_currentPage = Mathf.Min(m_currentPage, m_numberOfPages);
        UpdatePagingUI();
        ApplySort( m_filterData );
        PopulateInventory();
		if (NUF.SeventhBattle() && NUF.FirstEvolutionReady() && !m_stepPressHoldToEvolve.Executed)
		{
			TutorialManager.ExecuteStepEvolveMonster(m_ownerContainer, m_stepPressHoldToEvolve, "DJINN_DAMAGE_FIRE_WARRIOR");
			m_stepPressHoldToEvolve.Executed = true;
		}
    }

    public void PopulateInventory()
    {
        // Example: 8 holders, 19 monsters, page 3 gives skip 16 and number min(8, 3) = 3, so
        // monsters 16 to 18 are shown. An empty list gives skip 0 and number 0, an empty page.
        var skip = (m_currentPage - 1) * m_maxMonstersPerPage;
        var number = Mathf.Min(m_maxMonstersPerPage, m_allMonsters.Count - skip);

        var display = m_allMonsters.GetRange(skip, number);

        for (var i = 0; i < display.Count; ++i)
        {
            var portrait = CreatePortrait(PortraitHolders[i], display[i]);
            m_monsterPortraits.Add(portrait);
            TapAndHolders[i].SetActive(false);
        }

        // the user currently has less monsters than the available slots so
        // we need to show tap and hold slot
        if (display.Count < TapAndHolders.Count && m_currentPage == 1)
        {
            // Example: page 1 with 5 monsters activates tap-and-hold slot 5; slots past the shown
            // count are not switched here.
            TapAndHolders[display.Count].SetActive(true);
        }
        // Raised only after every portrait of the page has been created and parented.
        PortraitsCreated();
    }

    public void DetermineMaxPages()
    {
        m_maxMonstersPerPage = PortraitHolders.Count;

        // Example: 17 monsters over 8 holders gives 2.125, rounded up to 3 pages. Exactly 8
        // monsters, or none, falls to the else branch and gives 1 page.
        if (m_allMonsters.Count > 0 && m_allMonsters.Count > m_maxMonstersPerPage)
        {
            var delta = (float)m_allMonsters.Count / (float)m_maxMonstersPerPage;
            m_numberOfPages = Mathf.CeilToInt(delta);
        }
        else
        {
            m_numberOfPages = 1;
        }
    }

    public void PageLeft()
    {
        // Does nothing on the first page or when there is only one page, which keeps the page
        // within 1 to the page count.
        if (m_numberOfPages <= 1 || m_currentPage <= 1) return;

        m_currentPage = Mathf.Max(1, m_currentPage - 1);

        UpdatePagingUI();
        ClearInventory();
        PopulateInventory();
    }

    public void PageRight()
    {
        if (m_numberOfPages <= 1 || m_currentPage >= m_numberOfPages) return;

        m_currentPage = Mathf.Min(m_numberOfPages, m_currentPage + 1);

        UpdatePagingUI();
        ClearInventory();
        PopulateInventory();
    }

    void UpdatePagingUI()
    {
        // Shows text such as "2 / 3"; each arrow is hidden when there is no page in its direction.
        PagingText.text = string.Format("{0} / {1}", m_currentPage, m_numberOfPages);

        if (m_numberOfPages > 1)
        {
            PageLeftButton.SetActive(m_currentPage > 1);
            PageRightButton.SetActive(m_currentPage < m_numberOfPages);
        }
        else
        {
            PageLeftButton.SetActive(false);
            PageRightButton.SetActive(false);
        }
    }

    /// <summary>
    /// State is applied before parenting, and SetParent with worldPositionStays false makes the
    /// portrait take the holder's local layout.
    /// </summary>
    private MonsterPortrait CreatePortrait(GameObject parent, MonsterDefinition definition)
    {
        var portrait = Instantiate(MonsterPortaitPrefab);
        portrait.Monster = definition;

        // The portrait's events are forwarded through this component; portraits go away when
        // ClearInventory destroys the holder children.
        portrait.Clicked += OnMonsterPortraitClicked;
        portrait.InformationClicked += OnMonsterPortraitHeld;

		UpdatePortraitState(portrait);

        portrait.transform.SetParent(parent.transform, false);
		return portrait;
    }

    void OnMonsterPortraitClicked(MonsterPortrait portrait)
    {
        PortraitClicked(portrait);
    }

    void OnMonsterPortraitHeld(MonsterPortrait portrait)
    {
        PortraitHeld(portrait);
    }

    /// <summary>
    /// The checks run in a fixed order and the first match wins: tier 0, vault defence, training,
    /// finished training, then zero server health. Only the final branch does not set Disabled. A
    /// null portrait is ignored.
    /// </summary>
    public void UpdatePortraitState(MonsterPortrait portrait)
    {
        if (portrait != null)
        {
            var m = portrait.Monster;
            var state = MonsterEvolution.GetEvolutionState(m);
            if (m.Type.Tier == 0)
            {
                portrait.Disabled = true;
            }
            else if (m.IsDefendingVault)
            {
                portrait.ShowRaidState(true, true);
                portrait.Disabled = true;
            }
            else if (state == MonsterEvolution.State.Training)
            {
                portrait.ShowTrainingState(true);
                portrait.Disabled = true;
            }
            else if (state == MonsterEvolution.State.FinishedTraining)
            {
                portrait.ShowEvolvedState(true);
                portrait.Disabled = true;
            }
            else if (OnlineHelper.CurrentServerHealth(m) == 0)
            {
                portrait.ShowDeadState(true);
                portrait.Disabled = true;
            }
            else
            {
                portrait.ShowSelectedState(false);
            }

            // The info text is refreshed for every state from the current filter data.
            portrait.UpdateInfoText(m_filterData);
        }
    }

    /// <summary>
    /// Holders that are null or already destroyed are skipped by Unity's object truth check.
    /// </summary>
    public void ClearInventory()
    {
        m_monsterPortraits.Clear();
        for (int i = 0; i < PortraitHolders.Count; i++)
        {
            if (PortraitHolders[i])
            {
                PortraitHolders[i].DestroyChildren();
            }
        }
    }

    /// <summary>
    /// Sorts descending by the chosen option, reverses when ascending, then regroups without
    /// breaking the order inside each group: ready-to-summon first, then the rest, then tier-0
    /// monsters short of shards, then training monsters last.
    /// </summary>
    public void ApplySort(MonsterFilterData data)
    {
        var sorted = new List<MonsterDefinition>();

        if (data.SortBy == MonsterFilterData.SortingOptions.Element)
        {
            sorted = m_allMonsters.OrderByDescending(x => x.Element.Identifier).ToList();
        }
        else if (data.SortBy == MonsterFilterData.SortingOptions.Class)
        {
            sorted = m_allMonsters.OrderByDescending(x => x.Subtype.Subtype).ToList();
        }
        else if (data.SortBy == MonsterFilterData.SortingOptions.Power)
        {
            sorted = m_allMonsters
                .OrderByDescending(x => x.Type.Tier)
                .ThenByDescending(x => x.Subtype.Level)
                .ThenByDescending(x => x.Type.DamageMultiplier * x.Subtype.Damage)
                .ThenByDescending(x => x.Type.CriticalChanceMultiplier * x.Subtype.Critical)
                .ToList();
        }
        else
        {
            sorted = m_allMonsters
                .OrderByDescending(x => x.Type.Tier)
                .ThenByDescending(x => x.Subtype.Level)
                .ToList();
        }

        // Reversing the whole list also flips the order of ties.
        if (data.Ascending) sorted.Reverse();

		// Example: with A ready, B normal, C training and D short of shards, D moves to the end (A
		// B C D), C moves after it (A B D C), then A moves to the front, giving A B D C. FindAll
		// and RemoveAll keep relative order, so the sort holds within each group.
		var noSummon = sorted.FindAll(m => NotReadyToBeSummoned(m));
		sorted.RemoveAll(m => NotReadyToBeSummoned(m));
		sorted.AddRange(noSummon);

		var training = sorted.FindAll(m => Training(m));
		sorted.RemoveAll(m => Training(m));
		sorted.AddRange(training);

		var readyToSummon = sorted.FindAll(m => ReadyToBeSummoned(m));
		sorted.RemoveAll(m => ReadyToBeSummoned(m));
		sorted.InsertRange(0, readyToSummon);

        m_allMonsters = sorted;
    }
		
	/// <summary>
	/// Both summon predicates split tier-0 monsters on the same shard threshold, so each tier-0
	/// monster matches exactly one: with a shard count of 5, 4 shards is not ready and 5 is ready.
	/// </summary>
	private bool NotReadyToBeSummoned(MonsterDefinition m)
	{
		return m.Type.Tier == 0 && m.Shards < m.Evolution.ShardCount;
	}

	private bool ReadyToBeSummoned(MonsterDefinition m)
	{
		return m.Type.Tier == 0 && m.Shards >= m.Evolution.ShardCount;
	}

	private bool Training(MonsterDefinition m)
	{
		return MonsterEvolution.GetEvolutionState(m) == MonsterEvolution.State.Training;
	}

	public void OpenFilterPopup()
    {
        // The popup starts from the current filter and passes its result to OnFilterPopupClosed.
        SceneSingleton<WindowManager>.Instance.ShowPopup<MonsterFilterData>("MonsterFilterPopup", m_filterData, OnFilterPopupClosed);
    }

    private void OnFilterPopupClosed(MonsterFilterData data)
    {
        // A null result leaves the grid as it is.
        if (data != null)
        {
            // Re-running Init resets the list and the sort but keeps m_currentPage, clamped to the
            // new page count.
            Init(data, m_showSummon);
        }
    }

    public void MarkSelected(MonsterDefinition definition, bool selected)
    {
        // Only the portraits of the shown page are searched, so a monster on another page gets no
        // mark.
        var portait = m_monsterPortraits.Find(x => x.Monster == definition);

        if (portait != null)
        {
            portait.ShowSelectedState(selected);
        }
    }

    public void UpdateAllPortraits()
    {
        // Refreshes the state of the shown page's portraits only.
        m_monsterPortraits.ForEach(x => UpdatePortraitState(x));
    }
}
