/*
 * Sets up one difficulty tab of the travel window. It shows the player's stars against the total
 * for that difficulty, or the master level needed when the player is below it. Clicks are passed
 * back to the window that owns the tab. The window calls Initialise first, because OnTabClicked
 * uses the stored context and difficulty.
 */
using MM.Online.Models;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class TravelDifficultyTab : MonoBehaviour
{

    [SerializeField]
    private Animator m_anim;

    [SerializeField]
    private Text m_difficultyText;

    [SerializeField]
    private Text m_starsText;

    [SerializeField]
    private Text m_masterLevelRequired;

    [SerializeField]
    private GameObject m_masterLevelContainer;

    [SerializeField]
    private GameObject m_starsContainer;

	[SerializeField]
	private Color m_colorEnabled;

	[SerializeField]
	private Color m_colorDisabled;

    private TravelWindow m_context;

	private MapDifficulty m_difficulty;

	public void Initialise(TravelWindow travelWindowContext, MapDifficulty difficulty)
    {
		PlayerStateMap playerMap = Singleton<PlayerState>.Instance.Map;
		MapDatabase mapDatabase = MapDatabase.Instance;
		int playerStars = playerMap.GetTotalStarsForDifficulty (difficulty);
		int totalStars = mapDatabase.TotalStarsForDifficulty(difficulty);
		m_context = travelWindowContext;
		m_difficulty = difficulty;
		m_starsText.text = string.Format ("{0} / {1}", playerStars, totalStars);

		var requiredMasterLevel = mapDatabase.GetRequiredMasterLevel(difficulty);
		// The tab is locked only when the player's master level is strictly below the requirement,
		// so level 5 with 5 required stays open.
		var isLocked = Singleton<PlayerState>.Instance.Levelling.MasterLevel < requiredMasterLevel;
		m_difficultyText.color = isLocked ? m_colorDisabled : m_colorEnabled;
		m_masterLevelRequired.text = requiredMasterLevel.ToString();
		m_masterLevelContainer.SetActive(isLocked);
		m_starsContainer.SetActive(!isLocked);

		// Turning off the Button component keeps a locked tab visible but stops it responding to
		// clicks.
		GetComponent<Button>().enabled = !isLocked;
    }

    public void OnTabClicked()
    {
        m_context.OnTabChange(m_difficulty);
    }

    /// <summary>
    /// Only sets the Animator's Active flag; the tab's GameObject stays active either way.
    /// </summary>
    public void SetActive(bool active)
    {
        SetAnimationState(active);
    }

    private void SetAnimationState(bool isActive)
    {
        m_anim.SetBool("Active", isActive);
    }
}
