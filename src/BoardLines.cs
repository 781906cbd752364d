using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws linking lines between the gems of a previewed match, one ring of gems per step outward
/// from the first gem.
/// </summary>
public class BoardLines : MonoBehaviour
{
    [SerializeField] private BoardLineEffect m_lineEffect;
    [SerializeField] private Board m_board;
    private DrawState m_currentState;

    /// <summary>
    /// An undirected pair of gems already joined by a line; A and B may be stored in either order.
    /// </summary>
    private class Edge
    {
        public Gem A;
        public Gem B;
    }

    /// <summary>
    /// One preview's drawing. Once Remove is called it stops the coroutine's loop after the current
    /// step, so a replaced preview stops adding lines.
    /// </summary>
    private class DrawState
    {
        private Board m_board;
        private BoardLineEffect m_effect;
        private List<GameObject> m_drawn = new List<GameObject>();
        private List<Edge> m_edgeCache = new List<Edge>(8);
        private bool m_valid = true;

        public DrawState(Board board, BoardLineEffect effect)
        {
            m_board = board;
            m_effect = effect;
            m_effect.Initialise(board);
            m_effect.Reset();
        }

        /// <summary>
        /// Only gems still on gemBoard get a line, and gems already processed are cleared from it,
        /// so lines point outward from the root.
        /// </summary>
        private void DrawGemLines(Gem center,
                                  Gem[,] gemBoard)
        {
            // First draw the circle
            m_drawn.Add(m_effect.MakeCircle(center));

            // Always attempt to connect all 8 neighbours
            var column = center.Column;
            var row = center.Row;
            for (int i = 0; i < AdjacentOffsets.Length; i += 2)
            {
                var other = GetAtPosition(gemBoard,
                    column + AdjacentOffsets[i],
                    row + AdjacentOffsets[i + 1]);
                if (other)
                {
                    // We don't want diagonal lines to appear under other lines.
                    // So if we have a diagonal, check it doesn't fit this rule:
                    //     x OTHER
                    //     X .
                    // where x and OTHER are on the same line
                    var draw = true;
                    // Only a neighbour at Chebyshev distance 1 is joined. A diagonal is skipped
                    // when a straight neighbour of OTHER is also adjacent to center, because that
                    // gem will carry a straight line there instead.
                    if (StraightAdjacent(center, other))
                    {
                        // No condition that blocks straight lines from drawing
                    }
                    else if (DiagonalAdjacent(center, other))
                    {
                        // Check if there's any straight adjacent gems to OTHER
                        // that have not yet been drawn to while also being adjacent
                        // to center (those gems haven't been drawn to yet, because
                        // otherwise there'd be a line to them from OTHER, which we
                        // are currently not drawing.)
                        for (int j = 0; j < AdjacentOffsets.Length; j += 2)
                        {
                            var aboveOther = GetAtPosition(gemBoard,
                                other.Column + AdjacentOffsets[j],
                                other.Row + AdjacentOffsets[j + 1]);
                            if (aboveOther && Adjacent(center, aboveOther) && StraightAdjacent(other, aboveOther))
                            {
                                draw = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // This is not an adjacent gem, but perhaps one we processed a while back
                        draw = false;
                    }

                    // Make sure the same edge isn't drawn twice (if two nodes processed
                    // at the same time are adjacent)
                    if (draw && m_edgeCache.Find(e =>
                        ((e.A == center && e.B == other) || (e.A == other && e.B == center))) == null)
                    {
                        m_drawn.Add(m_effect.MakeLine(center, other));
                        m_edgeCache.Add(new Edge()
                        {
                            A = center,
                            B = other
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Clears m_valid first so a running DrawLinesCoroutine leaves its loop on its next check.
        /// </summary>
        public void Remove()
        {
            m_valid = false;
            for (int i = 0; i < m_drawn.Count; ++i)
            {
                m_effect.Remove(m_drawn[i]);
            }
            m_effect.Reset();
        }

        /// <summary>
        /// matches must be non-empty, and every gem must lie inside the board's Width by Height, or
        /// the indexing throws.
        /// </summary>
        public IEnumerator DrawLinesCoroutine(List<Gem> matches)
        {
            var root = matches[0];
            var gemBoard = new Gem[m_board.BoardLayouts.Width, m_board.BoardLayouts.Height];

            m_edgeCache.Clear();

            // Place the gems on the board
            int count = matches.Count;
            for (int i = 0; i < count; ++i)
            {
                var gem = matches[i];
                gemBoard[gem.Column, gem.Row] = gem;
            }

            // Do a BFS from the root and place lines to neighbours
            int distance = 0;
            int processedCount = 0;
            // Each pass handles every gem whose Chebyshev distance from the root equals distance.
            // Passes are 0.05 s apart, so a gem 3 cells out gets its lines after about 0.15 s. If
            // a gem appears twice in matches, processedCount can pass matches.Count and the loop
            // never ends.
            while (processedCount != matches.Count && m_valid)
            {
                for (int i = 0; i < count; ++i)
                {
                    var gem = matches[i];
                    if (Distance(root, gem) == distance)
                    {
                        // Remove this gem from the gem board so that
                        // the lines are not drawn to it.
                        gemBoard[gem.Column, gem.Row] = null;
                        DrawGemLines(gem, gemBoard);
                        processedCount++;
                    }
                }
                distance++;

                yield return new WaitForSeconds(0.05f);
            }
            // Commit is reached only when the loop finishes. If the state was removed during the
            // wait, Commit still runs once after that wait.
            m_effect.Commit();
        }
    }

    // The offsets from the current gem in a clockwise order.
    static readonly int[] AdjacentOffsets = 
    {
        -1, 0,
        -1, 1,
        0, 1,
        1, 1,
        1, 0,
        1, -1,
        0, -1,
        -1, -1
    };

    /// <summary>
    /// Safe to call when nothing is drawn; it clears the effect and stops the running draw.
    /// </summary>
    public void RemoveLines()
    {
        if (m_currentState != null)
        {
            m_currentState.Remove();
            m_currentState = null;
        }
    }

    /// <summary>
    /// Chebyshev distance, so diagonal neighbours count as 1. For (2,3) and (4,4) the result is
    /// max(1,2) = 2.
    /// </summary>
    private static int Distance(Gem a, Gem b)
    {
        return Mathf.Max(Mathf.Abs(a.Row - b.Row), Mathf.Abs(a.Column - b.Column));
    }

    private static bool Adjacent(Gem a, Gem b)
    {
        return Distance(a, b) == 1;
    }

    private static bool DiagonalAdjacent(Gem a, Gem b)
    {
        return Adjacent(a, b) && !StraightAdjacent(a, b);
    }

    private static bool StraightAdjacent(Gem a, Gem b)
    {
        return Adjacent(a, b) && (a.Column == b.Column || a.Row == b.Row);
    }

    /// <summary>
    /// Returns null outside the board instead of throwing, so callers can probe neighbours of edge
    /// gems.
    /// </summary>
    private static Gem GetAtPosition(Gem[,] gemBoard, int column, int row)
    {
        Gem result = null;
        if (column >= 0 && column < gemBoard.GetLength(0) &&
            row >= 0 && row < gemBoard.GetLength(1))
        {
            result = gemBoard[column, row];
        }
        return result;
    }

    /// <summary>
    /// The previous state is not removed here, so callers call RemoveLines first.
    /// </summary>
    public void DrawLines(List<Gem> matches)
    {
        m_currentState = new DrawState(m_board, m_lineEffect);
        StartCoroutine(m_currentState.DrawLinesCoroutine(matches));
    }
}
