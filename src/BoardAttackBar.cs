/*
 * Drives a two-layer gauge for the human side: a main bar tinted with the active monster's element
 * colour and a highlight bar in a fixed colour, each with caps kept at both ends. Gem counts from
 * the match callbacks become a fraction of m_gemCount, mapped through the m_values curve and
 * passed to Value, which snaps one bar straight to the new target. AnimateValue then eases the
 * other bar to that target at a growing speed, so a rise shows the highlight first and a fall
 * drops the main bar first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BoardAttackBar : MonoBehaviour
{
    [SerializeField]
    private Board m_board;

    [SerializeField]
    [Header("Power Bar")]
    private GameObject m_barParent;

    [SerializeField]
    private MeshRenderer m_bar;
    [SerializeField]
    private MeshRenderer m_leftCap;
    [SerializeField]
    private MeshRenderer m_rightCap;

    [SerializeField]
    [Header("Highlight Bar")]
    private GameObject m_highlightParent;

    [SerializeField]
    private MeshRenderer m_highlightBar;
    [SerializeField]
    private MeshRenderer m_leftHighlightCap;
    [SerializeField]
    private MeshRenderer m_rightHighlightCap;

    [SerializeField]
    private float m_startVelocity = 0.05f;
    [SerializeField]
    private float m_acceleration = 0.4f;

    [SerializeField]
    private int m_gemCount;
    [SerializeField]
    private AnimationCurve m_values;

    [SerializeField]
    private Color m_highlightColour;

    /// <summary>
    /// Handle of the running AnimateValue coroutine, null when idle; each starter checks it so a
    /// second animation never runs alongside the first.
    /// </summary>
    private Coroutine m_context;

    private int m_currentGemCount;
    private float m_currentValue;
    private float m_targetValue;

    private Battle m_battle;

    public bool Discharged
    {
        // Turns true only once the animation has brought the bar all the way to 0, not at the
        // moment Discharge is called.
        get { return m_currentValue == 0; }
    }

    private void Awake()
    {
        m_bar.transform.localScale = new Vector3(m_currentValue, m_bar.transform.localScale.y, m_bar.transform.localScale.z);
        m_highlightBar.transform.localScale = new Vector3(m_currentValue, m_highlightBar.transform.localScale.y, m_highlightBar.transform.localScale.z);

        UpdateCapPositions(m_bar, m_leftCap, m_rightCap);
        UpdateCapPositions(m_highlightBar, m_leftHighlightCap, m_rightHighlightCap);

        // Only the highlight set is coloured here; the main bar is tinted per monster in
        // OnMonsterActivated.
        SetupBarColours(m_highlightBar, m_leftHighlightCap, m_rightHighlightCap, m_highlightColour);
    }

    private void SetupBarColours(MeshRenderer bar, MeshRenderer leftCap, MeshRenderer rightCap, Color colour)
    {
        MaterialPropertyBlock props = new MaterialPropertyBlock();
        // The same block, holding the bar's existing properties plus the new colour, is then
        // applied to both caps so all three pieces match.
        bar.GetPropertyBlock(props);
        props.SetColor("_Color", colour);
        bar.SetPropertyBlock(props);

        leftCap.SetPropertyBlock(props);
        rightCap.SetPropertyBlock(props);
    }

    private void OnEnable()
    {
        m_battle = SceneSingleton<Battle>.Instance;
        if (m_battle)
        {
            m_battle.MonsterActivated += OnMonsterActivated;

            // Handles a monster that was already active before this component was enabled, so the
            // bar shows and is tinted without waiting for the event.
            if (m_battle.PlayerMonster)
                OnMonsterActivated(Player.Type.Human, null, m_battle.PlayerMonster);
        }
    }

    private void OnDisable()
    {
        if (m_battle)
        {
            m_battle.MonsterActivated -= OnMonsterActivated;
        }
        m_context = null;
    }

    public void Discharge()
    {
        // Resets the gem tally so later pops count from zero; Value(0) drops the main bar at once
        // and the coroutine then shrinks the highlight bar down to it.
        m_currentGemCount = 0;
        Value(0.0f);

        if (m_context == null && m_targetValue != m_currentValue)
            m_context = StartCoroutine(AnimateValue());
    }

    private void OnMonsterActivated(Player.Type player, Monster previous, Monster monster)
    {
        if (player == Player.Type.Human)
        {
            // A Monster converts to bool, so a null monster hides both bars. The colour is only
            // set when there is a monster to read the element from.
            m_barParent.SetActive(monster);
            m_highlightParent.SetActive(monster);
            if (monster)
                SetupBarColours(m_bar, m_leftCap, m_rightCap, monster.Element.Colour);
        }
    }

    private void OnMatchStarted(List<Gem> matches, Gem powerGem, float totalDamage)
    {
        m_currentGemCount += matches.Count;
        // Example: with m_gemCount 20 and 5 gems counted, percent is 0.25 and the target becomes
        // the m_values curve at 0.25.
        float percent = ((float)m_currentGemCount / m_gemCount);
        Value(m_values.Evaluate(percent));
    }

    private void OnMatchEnded(List<Gem> matches)
    {
        m_currentGemCount -= matches.Count;
        float percent = ((float)m_currentGemCount / m_gemCount);
        Value(m_values.Evaluate(percent));
    }

    private void OnPopMatches(List<Gem> matches)
    {
        m_currentGemCount += matches.Count;
        float percent = ((float)m_currentGemCount / m_gemCount);
        Value(m_values.Evaluate(percent));

        if (m_context == null && m_targetValue != m_currentValue)
            m_context = StartCoroutine(AnimateValue());
    }

    private void OnMatchChosen(int gemCount)
    {
        // Only adjusts the tally; the bar is not retargeted until the next call that goes through
        // Value.
        m_currentGemCount -= gemCount;
    }

    private void UpdateCapPositions(MeshRenderer bar, MeshRenderer leftCap, MeshRenderer rightCap)
    {
        // Caps sit in the parent's local space while bounds are in world units, so the half-width
        // is divided by the parent's world x scale. Example: extents.x 2 under a parent scaled 4
        // puts the left cap at local x 0.5 and the right cap at -0.5, each keeping its own y and
        // z.
        float invisibleScaleFactor = 1.0f / bar.transform.parent.lossyScale.x;

        Vector3 scaledBarLeftBound = new Vector3(invisibleScaleFactor * bar.bounds.extents.x, leftCap.transform.localPosition.y, leftCap.transform.localPosition.z);
        Vector3 scaledBarRightBound = new Vector3(invisibleScaleFactor * -bar.bounds.extents.x, rightCap.transform.localPosition.y, rightCap.transform.localPosition.z);

        leftCap.transform.localPosition = scaledBarLeftBound;
        rightCap.transform.localPosition = scaledBarRightBound;
    }

    public void Value(float value, bool force = false)
    {
        // Clamping means curve values outside 0..1 saturate. With force, both bars and the current
        // value jump to the target; otherwise only the leading bar moves now, the highlight on a
        // rise and the main bar on a fall, and AnimateValue later brings the other bar level.
        value = Mathf.Clamp(value, 0, 1.0f);
        m_targetValue = value;

        if (force)
        {
            m_bar.transform.localScale = new Vector3(m_targetValue, m_bar.transform.localScale.y, m_bar.transform.localScale.z);
            m_highlightBar.transform.localScale = new Vector3(m_targetValue, m_highlightBar.transform.localScale.y, m_highlightBar.transform.localScale.z);
            m_currentValue = m_targetValue;
        }
        else
        {
            if (m_targetValue > m_currentValue)
                m_highlightBar.transform.localScale = new Vector3(m_targetValue, m_highlightBar.transform.localScale.y, m_highlightBar.transform.localScale.z);
            else
                m_bar.transform.localScale = new Vector3(m_targetValue, m_bar.transform.localScale.y, m_bar.transform.localScale.z);
        }

        UpdateCapPositions(m_highlightBar, m_leftHighlightCap, m_rightHighlightCap);
        UpdateCapPositions(m_bar, m_leftCap, m_rightCap);
    }

    private IEnumerator AnimateValue()
    {
        // Velocity is a per-frame step in scale units that grows by m_acceleration per second; at
        // 60 frames per second the defaults give a first step of about 0.05 + 0.4/60 ≈ 0.057.
        float velocity = m_startVelocity;
        MeshRenderer bar = default(MeshRenderer);
        MeshRenderer leftCap = default(MeshRenderer);
        MeshRenderer rightCap = default(MeshRenderer);

        do
        {
            velocity += m_acceleration * Time.deltaTime;

            // Chosen each frame: a rise grows the main bar up to the highlight, a fall shrinks the
            // highlight bar down to the main bar.
            if (m_targetValue > m_currentValue)
            {
                bar = m_bar;
                leftCap = m_leftCap;
                rightCap = m_rightCap;
            }
            else
            {
                bar = m_highlightBar;
                leftCap = m_leftHighlightCap;
                rightCap = m_rightHighlightCap;
            }

            // MoveTowards starts from the chosen bar's own width and never overshoots, so the
            // value lands exactly on the target and ends the loop.
            var value = m_currentValue = Mathf.MoveTowards(bar.transform.localScale.x, m_targetValue, velocity);
            bar.transform.localScale = new Vector3(value, bar.transform.localScale.y, bar.transform.localScale.z);

            UpdateCapPositions(bar, leftCap, rightCap);

            yield return null;
        }
        while (m_currentValue != m_targetValue);

        m_context = null;
    }
}
