using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class MapNodeView : MonoBehaviour
{
    [Serializable]
    private class Star
    {
        public GameObject Off;
        public GameObject On;
    }

    [SerializeField]
    private UberButton      m_button;
    
    [SerializeField]
    private ButtonPricingPopulator m_cleanupPricing;

#pragma warning disable 0414
    
    [SerializeField]
    private Text            m_buttonText;

#pragma warning restore 0414
    
    [SerializeField]
    private Text            m_nodeNumber;
    
    [SerializeField]
    private SpriteResourceLoader    m_cityBG;
    
    [SerializeField]
    private GameObjectResourceLoader m_bossPortrait;

    [SerializeField]
    private GameObjectResourceLoader m_bossLogo;

    [SerializeField]
    private GameObject m_nextNodeLinePrefab;
    private GameObject m_nextNodeLine;
    
    [SerializeField]
    private Star[]          m_stars;

    [SerializeField]
    private Canvas          m_canvas;
    
    [SerializeField]
    private Animator        m_animator;

    [SerializeField]
    private Renderer        m_rendererBounds;

    [SerializeField]
    private SimpleRaycaster m_UIRaycaster;
    
    [Header("Cleanup Timer")]
    [SerializeField]
    private GameObject      m_timer;

	[SerializeField]
    private Text            m_timerText;

    [Header("Tutorial")]
    [SerializeField]
    private TutorialStep    m_cleanupStep;

    [SerializeField]
    private TutorialObject  m_tutorialObject;

    [SerializeField]
    private TutorialStep    m_cleanupStepStarted;

    private MapNode         m_node;

    private MapNodePopulator    m_nextNodePopulator;

    private MapCityPopulator    m_city;

    private Element.Type    m_currentElement;

    private bool            m_focused;

    private bool            m_locked;
    
    #if !TOOL
    private IEnumerator m_timerEnumerator;
    #endif

    public MapNode MapNode
    {
        get { return m_node; }
    }

    public Bounds Bounds
    {
        get { return m_rendererBounds.bounds; }
    }

    public Action<MapNode>  MapNodeClicked = node => { };

    private void OnEnable()
    {
        // the GameObject for the UberButton is created (pooled) at runtime and there is no other way of getting hold of it currently
        // than by having the script which assigns it parameters like cost etc. create it so we are doing that then locating the 
        // button (and id) and do the additional setup from there
        ButtonUberPopulator buttonPopulator = GetComponentInChildren<ButtonUberPopulator>(true);
        GameObject uberButton = buttonPopulator.Create();

        if (uberButton != null)
        {
            m_button = uberButton.GetComponent<UberButton>();
            m_buttonText = uberButton.GetComponentInChildren<Text>(true);
            
            m_tutorialObject = uberButton.GetComponent<TutorialObject>();

            m_cleanupPricing = uberButton.GetComponentInChildren<ButtonPricingPopulator>(true);


            m_UIRaycaster.AddGraphic(uberButton.GetComponent<Graphic>());
        }

        if (m_node != null)
        {
            PopulateInternal();

            if (NUF.FourthBattle() && !m_cleanupStep.Executed && m_node.Number == 3 && m_node.CanCleanup)
            {
                // Execute store open step
                TutorialManager.ExecuteStep(m_cleanupStep, m_tutorialObject);
                m_cleanupStep.Executed = true;   // Set to true to make sure the tutorial step is only execute once
            }
        }

        if (m_button != null)
        {
            m_button.Button.onClick.AddListener(OnNodeClicked);
        }

        m_UIRaycaster.enabled = m_focused;
    }

    private void OnFinished()
    {
        SceneSingleton<TutorialView>.Instance.Finished -= OnFinished;               
    }

    private void OnDisable()
    {
        m_locked = false;

        if (m_nextNodeLine != null)
        {
            Destroy(m_nextNodeLine);
        }

        if (m_button != null)
        {
            m_button.Button.onClick.RemoveListener(OnNodeClicked);
        }
    }

    public void Populate(MapNode node, MapNodePopulator nextNodePopulator, Element.Type colouring, MapCityPopulator city)
    {
        m_node                  = node;
        m_nextNodePopulator     = nextNodePopulator;
        m_city                  = city;
        m_currentElement        = colouring;

        if (isActiveAndEnabled)
        {
            PopulateInternal();
        }
    }

    private void PopulateInternal()
    {
        m_nodeNumber.text = m_node.Number.ToString();
        m_cleanupPricing.gameObject.SetActive(false);

        if (m_node.CaptureMonster)
        {
            m_cityBG.Resource       = BackgroundsManifest.GetBackgroundGraphicsByName(m_node.BackgroundId).MonsterSelectBackground;

            var bossGraphics        = m_node.BossMonster.Payload.GetGraphics(m_node.BossMonster);
            m_bossPortrait.Resource = bossGraphics.DetailsPortrait;
            m_bossLogo.Resource     = bossGraphics.MonsterLogo;
        }
        
        if (m_node.Unlocked)
        {
            m_button.ButtonState = m_node.CanCleanup
                ? ButtonType.Dispatch
                : ButtonType.Green;

            if (!m_node.Completed)
            {
                m_buttonText.SetText("ENTER");
            }
            else
            {
                // if the node is completed and cleanup has not been started yet then show the cleanup button
                if (!m_node.CleanupStarted)
                {
                    m_buttonText.SetText("CLEANUP");
                    m_cleanupPricing.gameObject.SetActive(true);
                    m_cleanupPricing.PriceType = "cleaning_crew_soft_initiate";
                }

                // we need to hide the cleanup if cleanup functionality is turned off on server
                m_button.gameObject.SetActive(NUF.CleanupEnabled());
            }
        }
        else
        {
            m_button.ButtonState = ButtonType.Inactive;
        }

        m_button.Button.interactable = m_node.Unlocked;

        // Set the number of currently animated stars on the UI to what has been saved for this node.
        m_animator.SetInteger("Stars", m_node.Stars);

        // Display timer if running cleanup
        if (m_node.Unlocked)
        {
            m_animator.SetInteger("DisplayTimer", m_node.Cleaning
                ? 1     // Start cleaning
                : m_node.CleanupReady || m_node.CleanupFinished
                    ? -1    // Cleanup finished -> removes timer
                    : 0     // Do nothing
            );
        }

        // Duplicate the progression line only if this is the first time this node and the next node were unlocked.
        if (m_nextNodeLine == null)
        {
            m_nextNodeLine = Instantiate(m_nextNodeLinePrefab) as GameObject;
            m_nextNodeLine.transform.localPosition  = transform.position;
            m_nextNodeLine.transform.rotation       = Quaternion.identity;
            Vector3 scale                           = m_nextNodeLine.transform.localScale;
            if (m_node.Completed || m_node.Stars > 0)
            {
                // get the world space rotation starting at node and pointing towards the next node
                if (m_nextNodePopulator != null)
                {
                    m_nextNodeLine.transform.rotation   = Quaternion.LookRotation(m_nextNodePopulator.transform.position - transform.position);
                    scale.z                             = (m_nextNodePopulator.transform.position - transform.position).magnitude;
                }
                else
                {
                    scale.z = 0;
                }
            }
            else
            {
                scale.z                                 = 0;
            }
            m_nextNodeLine.transform.localScale     = scale;
            m_nextNodeLine.transform.SetParent(transform);

            var elementalColouring = m_nextNodeLine.GetComponent<ElementalColouring>();
            if (elementalColouring)
            {
                elementalColouring.CurrentElement = m_currentElement;
            }
        }

        m_canvas.worldCamera = m_city.Camera;
        m_canvas.transform.LookAt(
            m_canvas.transform.position +
            m_city.Camera.transform.rotation * Vector3.forward,
            m_city.Camera.transform.rotation * Vector3.up);
        
        UpdateState();
    }

    public void UpdateStars(int previousStars, int stars)
    {
        // Reset the number of animated stars while setting the trigger that enables an animation to run
        // which plays each star from 0 for the new number of stars earned for this node.
        m_animator.SetInteger("Stars", previousStars);
        m_animator.SetTrigger("StarsReset");
        m_animator.SetInteger("StarsComplete", stars);
    }

    void UpdateState()
    {
        if (!m_node.Unlocked)
        {
            NodeLock();
        }
        else if (m_node.Cleaning)
        {
            #if !TOOL
            if (m_timerEnumerator != null)
            {
                StopCoroutine(m_timerEnumerator);
            }

            m_timerEnumerator = RunTimer();
            StartCoroutine(m_timerEnumerator);
            #endif
            
            NodeUnlock();
        }
        else if (m_node.CleanupFinished || m_node.CleanupReady)
        {
            NodeLock();
        }
        else
        {
            NodeUnlock();
        }

        UpdateNodeType();
    }

    // this is a call back either from the map node after it has started that it needs to animate the progress line
    // or from this map node's progressionline after it has been destroyed to instantiated the progession line attached
    // to THIS node and start it's unlock anim
    public IEnumerator AnimateProgressLine(float fromScale, float toScale, float smoothTime)
    {  
        m_nextNodeLine.transform.SetParent(null);
        
        float time = 0;
        while (time <= smoothTime)
        {
            float t = (float)Math.Min(time / smoothTime, 1);
            float scale = Mathf.Lerp(fromScale, toScale, t);
            Vector3 s = m_nextNodeLine.transform.localScale;
            s.z = scale;
            m_nextNodeLine.transform.localScale = s;
            yield return 0;
            time += Time.deltaTime;
        }

        m_nextNodeLine.transform.SetParent(m_nextNodePopulator.transform);
    }

    public void UpdateProgessLine()
    {
        if (m_nextNodePopulator == null)
        {
            return;
        }

        StartCoroutine(AnimateProgressLine(0, (m_nextNodePopulator.transform.position - transform.position).magnitude, 2.3f));
    }

    void UpdateNodeType()
    {
        MapNodeType type = MapNodeType.Normal;
        if (m_node.Completed)
        {
            if (m_node.CleanupFinished || m_node.CleanupReady)
            {
                type = MapNodeType.Completed;
            }
            else
            {                
                type = MapNodeType.Cleanup;
            }
        }
        else if (m_node.CaptureMonster)
        {
            type = MapNodeType.Boss;
        }

        m_animator.SetInteger("NodeType", (int)type);
    }

    #if !TOOL
    private IEnumerator RunTimer()
    {
        if ((bool)m_timer)
        {
            m_timer.SetActive(m_node.CleanupStarted && !m_node.CleanupFinished);
            var service = MM.Online.Services.TimeService;
            TimeSpan    remainingTime = m_node.CleanupTime.Subtract(service.ComputedCurrentServerTime);
            float       currTime = Time.realtimeSinceStartup;
            float       endTime = currTime + (float)remainingTime.TotalSeconds;
            float       secondsRemaining = endTime - currTime;
            do
            {
                m_timerText.text = TimeSpan.FromSeconds(secondsRemaining).ToReadableString(false, 2);
                
                float tmp = endTime - currTime;
                while ((int)secondsRemaining == (int)tmp)
                {
                    yield return null;
                    currTime = Time.realtimeSinceStartup;
                    tmp = endTime - currTime;
                }

                secondsRemaining = tmp;
            } while ((int)secondsRemaining > 0);

            yield return new WaitWhile(() => m_node.Cleaning);
            m_timerEnumerator = null;
            UpdateState();
        }
    }
    #endif

    public void OnNodeClicked()
    {
        if (m_node.Unlocked)
        {
            MapNodeClicked(m_node);
            if (NUF.FourthBattle() && m_node.Number == 3 && SceneSingleton<TutorialView>.Instance.Viewing)
            {
                SceneSingleton<TutorialView>.Instance.Finish(); // We don't want to show the star tutorial step if the other one is still showing
                TutorialManager.ExecuteStep(m_cleanupStepStarted); // After cleanup has been started show how long cleanup takes
                SceneSingleton<TutorialView>.Instance.Finished += OnFinished;               
            }
        }
    }

    public void NodeLock()
    {
        if (m_locked)
        {
            return;
        }

        m_animator.SetBool("InfoSmall", false);
        m_animator.SetBool("InfoBig", false);
        m_animator.SetBool("InfoLocked", true);
        m_locked = true;
    }

    public void NodeUnlock()
    {
        if (!m_locked)
        {
            return;
        }

        m_animator.SetBool("InfoLocked", false);
        m_locked = false;
    }

    public void NodeFocus()
    {
        if (m_node.Unlocked && (!m_node.CleanupStarted || m_node.Cleaning))
        {
            if (!m_focused)
            {
                m_animator.SetBool("InfoSmall", false);
                m_animator.SetBool("InfoBig", true);
                m_UIRaycaster.enabled = true;
                m_focused = true;
            }
        }
    }

    public void NodeDefocus()
    {
        if (m_node.Unlocked && (!m_node.CleanupStarted || m_node.Cleaning))
        {
            if (m_focused)
            {
                m_animator.SetBool("InfoBig", false);
                m_animator.SetBool("InfoSmall", true);
                m_UIRaycaster.enabled = false;
                m_focused = false;
            }
        }
    }
}
