/*
 * Builds and plays the preview effect for a power gem on the board. CreateEffect builds effect
 * objects only while none exist, a scaled square for bombs or one or two line arrows for line and
 * cross gems, and keeps them inactive. LaunchArrows then shows them and sends each to positions
 * worked out from the gem's column and row through the board helpers, and HideArrows resets and
 * hides them for reuse. The gem and power gem stored at creation are shared by all three steps.
 */
using UnityEngine;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using Blocks;
using UnityEngine.UI;


public class PowerGemMatchEffect : MonoBehaviour {

    public Blocks.PowerGem PG;
    public Gem gem;
    public PowerGemArrows Arrows;
    public PowerGemArrows Square;

    private bool m_rotate;
    /// <summary>
    /// How many arrows CreateArrows makes; gem types outside the line and cross groups keep the
    /// previous value, which starts at 0.
    /// </summary>
    private int count;

    private List<PowerGemArrows> m_arrows = new List<PowerGemArrows>();
    private Vector3 Destnation = new Vector3(0,0,0);
    private float m_duration = 0.15f;
    private float m_zOffset = 0;



    #region Board Calculations

    /// <summary>
    /// All positions come from the current board instance, looked up on each use.
    /// </summary>
    private Board m_board { get { return Board.Instance; } }

    Vector3 m_getFarTopPos(int col)
    {
        var pos = m_board.GetPosition(col,m_board.BoardLayouts.Height-1);
        return pos;
    }
    Vector3 m_getFarBottomPos(int col)
    {
        var pos = m_board.GetPosition(col,0);
        return pos;
    }
    Vector3 m_getFarLeftPos(int row)
    {
        var pos = m_board.GetPosition(0,row);
        return pos;
    }
    Vector3 m_getFarRightPos(int row)
    {
        var pos = m_board.GetPosition(m_board.BoardLayouts.Width-1,row);
        return pos;

    }
    /// <summary>
    /// Cell amount rows above, clamped to the top row, e.g. row 5 plus 3 on a 7-high board clamps
    /// to row 6; the other three step helpers clamp to the board edges the same way.
    /// </summary>
    Vector3 m_getUp(int col, int row, int amount)
    {
        int tempRow = row+amount;
        if(tempRow>m_board.BoardLayouts.Height-1)
        {
            tempRow = m_board.BoardLayouts.Height-1;
        }
        var pos = m_board.GetPosition(col, tempRow);
        return pos;
    }
    Vector3 m_getDown(int col, int row, int amount)
    {
        int tempRow = row-amount;
        if(tempRow<0)
        {
            tempRow = 0;
        }
        var pos = m_board.GetPosition(col, tempRow);
        return pos;
        
    }
    Vector3 m_getLeft(int col, int row, int amount)
    {
        int tempCol = col-amount;
        if(tempCol<0)
        {
            tempCol = 0;
        }
        var pos = m_board.GetPosition(tempCol, row);
        return pos;
        
    }
    Vector3 m_getRight(int col, int row, int amount)
    {
        int tempCol = col+amount;
        if(tempCol>m_board.BoardLayouts.Width-1)
        {
            tempCol = m_board.BoardLayouts.Width-1;
        }
        var pos = m_board.GetPosition(tempCol, row);
        return pos;
    }
    #endregion

    public void CreateEffect(PowerGem pg)
    {
        if(pg is Bomb)
        {
            CreateSquare(pg);
        }
        else
        {
			CreateArrows(pg);
        }
    }

    public void CreateSquare(PowerGem pg)
    {
        PG = pg;
        gem = pg.Gem;
        // PG and gem are replaced even when an effect already exists, but no second square is
        // made.
        if(m_arrows.Count > 0)
        {
            return;
        }
        var arrow = Instantiate(Square);
        arrow.transform.SetParent(this.gameObject.transform,false);
        m_arrows.Add(arrow);
        arrow.gameObject.SetActive(false);
    }
    
    public void CreateArrows(PowerGem pg)
    {
        // Once any effect object exists, later calls return without changing PG.
        if(m_arrows.Count > 0)
        {
            return;
        }
        
        // This test sees the PG stored by an earlier call, before it is replaced below.
        if(PG is Blocks.Bomb)
        {
            CreateSquare(pg);
            return;
        }

        PG = pg;
        gem = pg.Gem;
        if(PG is Blocks.Vertical || PG is Blocks.Horizontal || PG is SmallVertical || PG is SmallHorizontal)
        {
            count = 1;
        }
        else if (PG is Blocks.Cross || PG is Blocks.HeavyCross || PG is SmallCross)
        {
            count = 2;
        }

        for(int i = 0; i < count; i++)
        {
            // Each arrow is parented keeping its local transform and stays inactive until
            // LaunchArrows.
            PowerGemArrows arrow = Instantiate(Arrows);
            arrow.transform.SetParent(this.gameObject.transform,false);
            m_arrows.Add(arrow);
            arrow.gameObject.SetActive(false);
        }

    }

    public void LaunchArrows()
    {
        foreach(PowerGemArrows arrow in m_arrows)
        {
            arrow.gameObject.SetActive(true);
        }
        // Branches are tried in order and only the first matching type runs; each indexes
        // m_arrows, so the arrow count from creation must fit the branch.
        if(m_arrows.Count > 0)
        {
            if(PG is SmallVertical)
            {
                var sv = (SmallVertical)PG;
                // Half the matched length, truncated: MatchVertical 5 gives 2.5 and so 2 cells up
                // and down from the gem, clamped at the board edges.
                float offset = sv.MatchVertical/2f;
                int tempOffset = (int)offset;
                m_arrows[0].MoveToTargets(m_getUp(gem.Column, gem.Row, tempOffset), m_getDown((gem.Column),(gem.Row), tempOffset),gem.transform.position,gem.transform.position);
            }
            else if(PG is SmallHorizontal)
            {
                var sh = (SmallHorizontal)PG;
                float offset = sh.MatchHorizontal/2f;
                int tempOffset = (int)offset;
                m_arrows[0].MoveToTargets(m_getLeft(gem.Column, gem.Row, tempOffset), m_getRight(gem.Column, gem.Row, tempOffset),gem.transform.position,gem.transform.position);
            }
            else if(PG is SmallCross)
            {
                var sc = (SmallCross)PG;
                // One half-length from CrossMatchedCount is used for both axes, drawn by the two
                // arrows.
                float offset = sc.CrossMatchedCount/2f;
                int tempOffset = (int)offset;
                m_arrows[0].MoveToTargets(m_getUp(gem.Column,gem.Row, tempOffset), m_getDown(gem.Column,gem.Row, tempOffset),gem.transform.position,gem.transform.position);
               	m_arrows[1].MoveToTargets(m_getLeft(gem.Column,gem.Row, tempOffset), m_getRight(gem.Column,gem.Row, tempOffset),gem.transform.position,gem.transform.position);
            }
            else if(PG is Vertical)
            {
                var v = (Vertical)PG;
                // ScaleLine widens only when the column count is 3.
                m_arrows[0].ScaleLine(v.Columns);
                // Both ends start at the gem's world position and run to the top and bottom cells
                // of its column.
                m_arrows[0].MoveToTargets(m_getFarTopPos(gem.Column),m_getFarBottomPos(gem.Column),gem.transform.position,gem.transform.position);
            }
            else if (PG is Horizontal)
            {
                var h = (Horizontal)PG;
                m_arrows[0].ScaleLine(h.Rows);
                m_arrows[0].MoveToTargets(m_getFarLeftPos(gem.Row),m_getFarRightPos(gem.Row),gem.transform.position,gem.transform.position);
            }
            else if (PG is Cross)
            {
                m_arrows[0].MoveToTargets(m_getFarTopPos(gem.Column),m_getFarBottomPos(gem.Column),gem.transform.position,gem.transform.position);
                m_arrows[1].MoveToTargets(m_getFarLeftPos(gem.Row),m_getFarRightPos(gem.Row),gem.transform.position,gem.transform.position);
            }
            else if (PG is HeavyCross)
            {
                var cross = (HeavyCross)PG;
                // Heavy crosses always get the three-lane width on both lines.
                m_arrows[0].ScaleLine(3);
                m_arrows[1].ScaleLine(3);
                m_arrows[0].MoveToTargets(m_getFarTopPos(gem.Column),m_getFarBottomPos(gem.Column),gem.transform.position,gem.transform.position);
                m_arrows[1].MoveToTargets(m_getFarLeftPos(gem.Row),m_getFarRightPos(gem.Row),gem.transform.position,gem.transform.position);
            }
            else if(PG is Bomb)
            {
                var b = (Bomb)PG;
                float n = 1;
                // Square size grows 2.25 per radius step from a base of 1: radius 1 gives 3.25, 2
                // gives 5.5, 3 or more 7.75, and any other radius keeps 1.
                if(b.Radius == 1)
                {
                    n = 3.25f;
                }
                else if(b.Radius == 2)
                {
                    n = 5.5f;
                }
                else if(b.Radius >= 3)
                {
                    n = 7.75f;
                }
                m_arrows[0].ScaleToValue(n,gem.transform.position);
            }
		}
    }

    public void HideArrows()
    {
        foreach(PowerGemArrows arrow in m_arrows)
        {
            if(arrow.Square != null)
            {
                // Shrinks the square back to 0.25 so the next ScaleToValue grows it from that
                // size.
                arrow.Square.transform.localScale = new Vector3(0.25f,0.25f,1);
            }
            arrow.gameObject.SetActive(false);
        }
    }
}
