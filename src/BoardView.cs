/*
 * Drives the on-board visuals of a match preview. While enabled it listens to the board's matching
 * and input events. A previewed match first clears any earlier preview (lines, touched gems, arrow
 * effects, power gem pointer). It then draws new connecting lines, updates the damage slider,
 * attaches a pointer for a power gem and starts arrow effects on each power gem in the match. A
 * chosen or cancelled match, or input returning to None, tears the preview down again.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoardView : SceneSingleton<BoardView>
{
    /// <summary>
    /// Holds a grid cell and its position; the world position is computed once from the parent's
    /// transform at construction, so it does not follow later moves of the parent.
    /// </summary>
    public class TilePlacement
    {
        private Transform m_parent;

        public TilePlacement(int row, int col, Transform parent, Vector2 localPosition)
        {
            Row = row;
            Col = col;
            LocalPosition = localPosition;
            WorldPosition = parent.TransformPoint(localPosition);
        }

        public int Row { get; private set; }

        public int Col { get; private set; }

        public Vector2 LocalPosition { get; private set; }

        public Vector2 WorldPosition { get; private set; }
    }

    #region Matching Sparkle Effects

    public PowerGemMatchEffect ArrowMatchEffect;
    public PowerGemPointer PointerEffect;
    private PowerGemPointer m_currentPowerGemPointer;

    #endregion

    public DotDamageSlider DotDamageSlider
    {
        get { return m_dotDamageSlider; }
    }

    [SerializeField]
    private Board m_board;

    [Header("Canvas UI Reference")]
    [SerializeField]
    private DotDamageSlider m_dotDamageSlider;
    [SerializeField]
    private BoardLines m_boardLines;
    public BoardLines BoardLines { get { return m_boardLines; } }

    [Header("Debugging")]
    [SerializeField]
    private bool m_generateTestTileNodes = false;

    [SerializeField]
    [Header("Board Settings")]
    private int m_tileSizeWidth = 1;

    [SerializeField]
    private int m_tileSizeHeight = 1;

	public bool DisableAttackButtonUntilNoTurns = false;

    [SerializeField] private HumanPlayer m_humanPlayer;
	[SerializeField] private BattleFlow m_battleFlow;

    /// <summary>
    /// The gem must carry an Animator, whose "GemTouched" parameter is set; a null or destroyed gem
    /// is skipped by Unity's bool conversion.
    /// </summary>
    public void TouchGem(Gem gem, bool touch)
    {
        if (gem)
            gem.GetComponent<Animator>().SetBool("GemTouched", touch);
    }

    /// <summary>
    /// Every subscription here is undone in OnDisable, so a disabled view gets no callbacks and
    /// re-enabling does not subscribe twice.
    /// </summary>
    private void OnEnable()
    {
        m_board.Matching.MatchPreviewed += PreviewMatch;
        m_board.Matching.MatchChosen += HideMatchPreview;
        m_board.Matching.MatchCancelled += HideMatchPreview;
        m_board.Input.OnBoardInputChanged += OnBoardGemInputUpdated;
    }

    private void OnDisable()
    {
        m_board.Matching.MatchPreviewed -= PreviewMatch;
        m_board.Matching.MatchChosen -= HideMatchPreview;
        m_board.Matching.MatchCancelled -= HideMatchPreview;
        m_board.Input.OnBoardInputChanged -= OnBoardGemInputUpdated;
    }

    /// <summary>
    /// With hide true the effect object is kept and only its arrows hidden, so GemEffect reuses it;
    /// with false it is destroyed and the reference cleared, so the next GemEffect instantiates a
    /// fresh one.
    /// </summary>
    public void RemoveArrows(bool hide = true)
    {
        foreach (var gem in Board.Instance.Gems)
        {
            if (gem != null && gem.Block is Blocks.PowerGem)
            {
                var powerGem = (gem.Block as Blocks.PowerGem);
                if (powerGem.MatchEffect != null)
                {
                    if (hide)
                    {
                        powerGem.MatchEffect.HideArrows();
                    }
                    else
                    {
                        Destroy(powerGem.MatchEffect.gameObject);
                        powerGem.MatchEffect = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks every cell of the layout's width by height and sets the touched state of each gem
    /// found, not only matched ones.
    /// </summary>
    public void SetGemsTouched(bool touched)
    {
        for (int row = 0; row < m_board.BoardLayouts.Height; ++row)
        {
            for (int col = 0; col < m_board.BoardLayouts.Width; ++col)
            {
                var gem = m_board.GetAtPosition(col, row);
                if (gem != null)
                {
                    gem.SetTouched(touched);
                }
            }
        }
    }

    /// <summary>
    /// Offsets the index by half a tile away from zero: with the default sizes of 1, col 2 gives x
    /// 2.5 and col -1 gives x -1.5.
    /// </summary>
    public Vector2 CalculateTileCenter(int row, int col)
    {
        float y = 0;
        float x = 0;

        float tileHalfWidth = m_tileSizeWidth * 0.5f;
        float tileHalfHeight = m_tileSizeHeight * 0.5f;

        if (col >= 0)
            x = col + tileHalfHeight;
        else
            x = col - tileHalfHeight;

        if (row >= 0)
            y = row + tileHalfWidth;
        else
            y = row - tileHalfWidth;

        return new Vector2(x, y);
    }

    private void CancelPowerGemPointer()
    {
        // Cancel power gem pointer if necessary
        if (m_currentPowerGemPointer)
        {
            Destroy(m_currentPowerGemPointer.gameObject);
        }
    }

    /// <summary>
    /// Instantiates an effect only when the power gem has none, parents it under the board with its
    /// local transform kept, then builds and launches the arrows.
    /// </summary>
    private void GemEffect(Blocks.PowerGem powerGem)
    {
        if (powerGem.MatchEffect == null)
            powerGem.MatchEffect = Instantiate(ArrowMatchEffect);

        powerGem.MatchEffect.transform.SetParent(
            Board.Instance.BoardParent.transform, false);

        powerGem.MatchEffect.CreateEffect(powerGem);
        powerGem.MatchEffect.LaunchArrows();
    }


    #region PreviewMatch
    /// <summary>
    /// The last gem in matches anchors the damage slider, so the list must not be empty.
    /// </summary>
    private void PreviewMatch(Gem gem, List<Gem> matches, Gem powerGem, float damage)
    {
        var end = matches[matches.Count - 1];

        // Clearing must come before DrawLines, which replaces the current line state without
        // removing the lines it already drew.
        BoardLines.RemoveLines();
        SetGemsTouched(false);
        RemoveArrows(true);
        CancelPowerGemPointer();

        m_boardLines.DrawLines(matches);
        DotDamageSlider.UpdateDotSlider(end, damage, matches.Count);
        DotDamageSlider.SetText(gem);
        if (powerGem != null)
        {
            // The pointer is parented to the previewed gem with its local transform kept.
            powerGem.transform.position = Vector3.zero;
            m_currentPowerGemPointer = Instantiate(PointerEffect).Construct(powerGem);
            m_currentPowerGemPointer.transform.SetParent(gem.transform, false);
        }
        
        // Marks each matched gem touched and starts arrow effects on any power gem among them.
        foreach (var item in matches)
        {
            item.SetTouched(true);
            if (item.Block is Blocks.PowerGem)
            {
                GemEffect(item.Block as Blocks.PowerGem);
            }
        }
    }
    

    /// <summary>
    /// Only the gems in the given list are untouched, unlike the None input path, which clears
    /// every gem on the board.
    /// </summary>
    private void HideMatchPreview(List<Gem> matches)
    {
        RemoveArrows(true);
        m_boardLines.RemoveLines();
        DotDamageSlider.HideDotSlider();
        CancelPowerGemPointer();

        for (int i = 0; i < matches.Count; ++i)
        {
            matches[i].SetTouched(false);
        }
    }

    /// <summary>
    /// Only the None state is handled; every other state leaves the preview as it is.
    /// </summary>
    private void OnBoardGemInputUpdated(BoardInput.State state, Gem gem)
    {
        switch (state)
        {
            case BoardInput.State.None:
            {
                RemoveArrows(true);
                SetGemsTouched(false);
                m_boardLines.RemoveLines();
                DotDamageSlider.HideDotSlider();
                CancelPowerGemPointer();
                break;
            }
        }
    }
    #endregion
    
}
