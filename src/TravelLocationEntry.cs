/*
 * Fills one row of the travel list for a city: star progress, name, node range, flags for current,
 * newly unlocked and completed, and a background taken from the city's first node. TravelWindow
 * calls Init each time the list is built. OnTravelClicked hands this row back to the window, which
 * reads CityIndex and Difficulty to pick the destination. A null progress means the player has not
 * reached the city, so it counts as zero stars and not completed.
 */
using UnityEngine;
using UnityEngine.UI;
using Definitions;
using MM.Online.Models;

public class TravelLocationEntry : MonoBehaviour
{
	[SerializeField]
	private Text m_locationButtonText;

	[SerializeField]
	private Text m_locationText;

	[SerializeField]
	private GameObject m_currentLocation;

	[SerializeField]
	private Text m_starProgress;

	[SerializeField]
	private UberButton m_travelButton;

    [SerializeField]
    private SpriteResourceLoader m_background;

	[SerializeField]
	private GameObject m_new;

    [SerializeField]
    private Image m_backgroundImage;

    [SerializeField]
    private Text m_nodeRangeText;

    [SerializeField]
    private GameObject m_tick;

    /// <summary>
    /// Holds the id of the background already loaded, so Init skips the manifest lookup when the id
    /// has not changed.
    /// </summary>
    private string m_currentBackgroundId;

	private TravelWindow m_context;

	private int m_cityIndex;

	private MapDifficulty m_difficulty;

    public int CityIndex
    {
		get { return m_cityIndex; }
    }

    public MapDifficulty Difficulty
    {
        get { return m_difficulty; }
    }

    public void Init(TravelWindow context, MapAreaDefinition mapDefinition, bool active, int regionId, PlayerCityMapProgress playerProgress, int nodeStart, int nodeEnd, bool newUnlock)
    {
		m_context = context;

		int playerStars = playerProgress != null ? playerProgress.Stars : 0;
        bool playerCompleted = playerProgress != null ? playerProgress.Completed : false;

        m_starProgress.text = string.Format("{0} / {1}", playerStars, mapDefinition.TotalStars);

		m_locationButtonText.SetText(mapDefinition.LocalizedName);
		m_locationText.SetText(mapDefinition.LocalizedName);

        m_nodeRangeText.SetText("LOCATIONS", nodeStart, nodeEnd);

        // A completed or current city gets a plain label instead of a travel button.
        if (playerCompleted || active)
        {
			m_travelButton.gameObject.SetActive(false);
            m_locationText.gameObject.SetActive(true);
        }
        else
        {
            m_travelButton.gameObject.SetActive(true);
            m_locationText.gameObject.SetActive(false);

            // Inside this branch active is always false, so the button is enabled for a city
            // that has been reached or is flagged as newly unlocked.
            bool shouldButtonBeEnabled = (playerProgress != null || newUnlock) || active;
            m_travelButton.ButtonState = (shouldButtonBeEnabled) ? ButtonType.Secondary : ButtonType.Disabled;
        }

        m_currentLocation.SetActive(active);
		m_new.SetActive(newUnlock);
        m_tick.SetActive(playerCompleted);

        m_cityIndex = regionId;
        m_difficulty = mapDefinition.Difficulty;

        var colour = m_backgroundImage.color;
        // The background is hidden for a city that has no progress and is not newly unlocked.
        colour.a = (playerProgress == null && !newUnlock) ? (float)0f : 255;
        m_backgroundImage.color = colour;

        // The first zone must have at least one node, since the first node's background is used
        // for the whole city.
        string backgroundId = mapDefinition.Zones[0].Nodes[0].BackgroundId;

        if(m_currentBackgroundId != backgroundId)
        {
            var background = BackgroundsManifest.GetBackgroundGraphicsByName(backgroundId);

            // If the lookup fails, the previous background and id are kept, so the next Init tries
            // the new id again.
            if (background != null)
            {
                m_background.Resource = background.MonsterSelectBackground;
                m_currentBackgroundId = backgroundId;
            }
        }
	}

	public void OnTravelClicked()
	{
		m_context.OnTravelPressed(this);
	}
}
