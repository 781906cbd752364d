/*
 * Keeps a scene-wide grid of Gem objects indexed [column, row] and the operations that fill,
 * animate, lock and query it. Initialise must run after Awake and before any grid access, since it
 * allocates the array from the BoardLayouts size and then drains both lock counters. Spawn first
 * moves existing gems down into empty cells, then creates new gems through the cached GemFactory
 * in the cells still empty. Two lock counters drive the "Darken" animation bool, and the
 * neighbour, row, column and random-pick queries all read the grid through a bounds-checked
 * lookup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;using MelriLor.UI;

public class Board : SceneSingleton<Board> {
	[HeaderAttribute("Animated Intro Stuff")]
	[SerializeField] Vector3 m_gemStartOffset;
	[SerializeField] float m_gemSlideInDuration;
	[SerializeField] float m_camShakeDuration;
	[SerializeField] AnimationCurve m_gemSlideInCurve;

	[HeaderAttribute("Real board matching stuffs")]
	public float BlockWidth = 0;
	public float Padding = 0;
	public AnimationTrigger Anim;
	public GameObject BoardParent;
	public GameObject BoardRoot;
	public BoardLayouts BoardLayouts;
	public BoardInput Input;
	public GameObject BoardFXMask;
	
	[HeaderAttribute("Spawning")]
	[SerializeField] public float m_spawnWait = 0.05f;
	[SerializeField] public float m_spawnWaitTime = 0.01f;
	/// <summary>
	/// Scales both spawn delays; IncreaseWaitTimeMultiplier divides it and ResetWaitTimes restores
	/// it to 1.
	/// </summary>
	float WaitTimeMultiplier = 1f;
	[SerializeField] float WaitTimeMultiplierStep = 2f;
	
	BoardBacking m_boardBacking;

	/// <summary>
	/// Counts nested PushLock calls; only the transitions between 0 and 1 change the Darken
	/// animation.
	/// </summary>
	int m_locked = 0;
	/// <summary>
	/// Counts locks that block the board without touching the Darken animation.
	/// </summary>
	int m_noDarkenLocked = 0;

	[SerializeField] MatchingState m_matchingState;
	public MatchingState Matching { get { return m_matchingState; } }

	public System.Action<List<Gem>> Match;

	bool m_busy = true;
	public bool Busy { get { return m_busy; } set { m_busy = value; } }

	public bool Locked { get { return m_locked > 0 || m_noDarkenLocked > 0; } }

	/// <summary>
	/// Builds a new flat list column by column, keeping null cells, so its length is always Width *
	/// Height; throws if read before Initialise has allocated m_gems.
	/// </summary>
	public List<Gem> Gems {
		get {
			int width = m_gems.GetLength(0);
			int height = m_gems.GetLength(1);
			List<Gem> gems = new List<Gem>(width * height);
			for (int c = 0; c < width; c++) {
				for (int r = 0; r < height; r++) {
					gems.Add(m_gems[c, r]);
				}
			}
			return gems;
		}
	}

	/// <summary>
	/// Returns the live array itself, so writes through it change board state directly.
	/// </summary>
	public Gem[,] GetGems {
		get {
			return m_gems;
		}
	}

	[SerializeField] bool m_spawnByRows;

	GemFactory m_gemFactory;
	Gem[,]m_gems;

	float SpawnWaitTime { get { return m_spawnWaitTime * WaitTimeMultiplier; } }

	float SpawnWait { get { return m_spawnWait * WaitTimeMultiplier; } }

    /// <summary>
    /// Eight (column, row) offset pairs in a ring starting at the left neighbour; the pairs at even
    /// positions are the four direct neighbours, which CheckAdjacent relies on when it steps by 4.
    /// </summary>
    static readonly int[] AdjacentOffsets = new int[] {
        -1,  0, 
        -1,  1, 
         0,  1, 
         1,  1, 
         1,  0, 
         1, -1, 
         0, -1, 
        -1, -1, 
    };

	static readonly int[] DirectAdjacentOffsets = new int[] {
		-1, 0,

		0, 1,

		1, 0,

		0, -1,
	};

	static readonly int[] Diagonals = new int[] {
		//Top Left
		-1, 1,

		//Top Right
		1, 1,

		//Bottom Right
		1, -1,

		//Bottom Left
		-1, -1,
	};

	/// <summary>
	/// Caches the factory and backing singletons; the factory's parent is whatever object named
	/// "BoardParentOffset" GameObject.Find returns.
	/// </summary>
	void Awake() {
		base.Awake();
		m_gemFactory = SceneSingleton<GemFactory>.Instance;
		m_gemFactory.GemPerant = GameObject.Find("BoardParentOffset");
		m_boardBacking = SceneSingleton<BoardBacking>.Instance;
	}

	/// <summary>
	/// Destroys the gem objects but leaves their references in the array; Initialise replaces the
	/// array afterwards.
	/// </summary>
	public void Reset() {
        if (m_gems != null) {
            foreach (Gem gem in m_gems) {
                if (gem != null) {
                    Destroy(gem.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// The array is allocated before the layouts initialise so layout setup can place gems into it;
    /// the loop then clears no-darken locks first and normal locks after, and the last PopLock
    /// turns Darken off and pulses the backing.
    /// </summary>
    public IEnumerator Initialise() {
        m_gems = new Gem[BoardLayouts.Width, BoardLayouts.Height];
        yield return BoardLayouts.Initialise();
        m_boardBacking.UpdateBacking();
        while (Locked) {
			if (m_noDarkenLocked > 0) {
				PopNoDarkenLock();
				continue;
			}
			PopLock();
		}
		m_busy = true;
    }

	/// <summary>
	/// Slides every gem in from m_gemStartOffset, each row starting 0.07s after the previous one,
	/// with three camera shakes spread over the animation.
	/// </summary>
	public IEnumerator DoIntroSeq() {
		List<Gem> gems = ListPool<Gem>.Get();
		List<Vector3> startPositions = ListPool<Vector3>.Get();
		List<Vector3> endPositions = ListPool<Vector3>.Get();

		List<float> startTimes = ListPool<float>.Get();

		float startTime = Time.time;
		float[] cameraShakeTime = new float[3];
		cameraShakeTime[0] = startTime + m_gemSlideInDuration;

		int columns = m_gems.GetLength(0);
		int rows = m_gems.GetLength(1);
		for (int r = 0; r < rows; r++) {
			for (int c = 0; c < columns; c++) {
				var gem = m_gems[c, r];
				if (gem != null) {
					gem.gameObject.SetActive(true);
					gems.Add(gem);
					endPositions.Add(gem.transform.localPosition);

					startTimes.Add(startTime);

					gem.transform.localPosition += m_gemStartOffset;
					startPositions.Add(gem.transform.localPosition);
				}
			}
			// Example: 3 rows and a 0.5s slide starting at t0 give row starts t0, t0+0.07,
			// t0+0.14, so startTime ends at t0+0.21 and endTime at t0+0.71.
			startTime += 0.07f;
		}

		float endTime = startTime + m_gemSlideInDuration;
		float invDuration = 1f/m_gemSlideInDuration;

		// Continuing the example, the shakes fall at t0+0.5, t0+0.555 and t0+0.61.
		cameraShakeTime[2] = endTime - 0.1f;

		cameraShakeTime[1] = (cameraShakeTime[0] + cameraShakeTime[2]) * 0.5f;

		
		int cameraShakeIndex = 0;
		while(Time.time < endTime) {
			var currTime = Time.time;
			for (int i = 0; i < gems.Count; i++) {
				// Alpha is negative for rows that have not started yet and can pass 1;
				// LerpUnclamped keeps any overshoot the curve produces.
				float alpha = (currTime - startTimes[i]) * invDuration;
				alpha = m_gemSlideInCurve.Evaluate(alpha);
				gems[i].transform.localPosition = Vector3.LerpUnclamped(startPositions[i], endPositions[i], alpha);
			}

			// The index stops at 2, so once the third time passes, the strong shake is requested
			// again on each frame until the loop ends.
			if (cameraShakeIndex < cameraShakeTime.Length && cameraShakeTime[cameraShakeIndex] < currTime) {
				if (cameraShakeIndex == 0) {
					SceneSingleton<CameraShake>.Instance.DoWeakShake(m_camShakeDuration);
					cameraShakeIndex++;
				} else if (cameraShakeIndex == 1) {
					SceneSingleton<CameraShake>.Instance.DoNormalShake(m_camShakeDuration);
					cameraShakeIndex++;
				} else {
					SceneSingleton<CameraShake>.Instance.DoStrongShake(m_camShakeDuration);
				}
			}

			yield return null;
		}

		//Just in case
		for (int i = 0; i < gems.Count; i++) {
			gems[i].transform.localPosition = endPositions[i];
		}

		ListPool<Gem>.Release(gems);
		ListPool<Vector3>.Release(startPositions);
		ListPool<Vector3>.Release(endPositions);
		ListPool<float>.Release(startTimes);

		// Lets the last shake play out before the coroutine finishes.
		yield return new WaitForSeconds(m_camShakeDuration);
	}

	public void HideDarkenator() {
    	Anim.SetAnimationBool("Darken", false);
    }

    /// <summary>
    /// Only the first push turns Darken on; further pushes just deepen the count.
    /// </summary>
    public void PushLock() {
    	m_locked++;
    	if (m_locked > 1) {
			return;
		}
		Anim.SetAnimationBool("Darken", true);    		
    }

    /// <summary>
    /// Darken turns off and the backing pulses only once the count drops to zero or below.
    /// </summary>
    public void PopLock() {
    	m_locked--;
    	if (m_locked > 0) {
    		return;
    	}
		Anim.SetAnimationBool("Darken", false);
		SceneSingleton<BoardBackingPulse>.Instance.PulseBoard();
    }

    public void PushNoDarkenLock() {
    	m_noDarkenLocked++;
    }

    public void PopNoDarkenLock() {
    	m_noDarkenLocked--;
    }

    /// <summary>
    /// Sets the count directly and changes Darken only when Locked itself flips; a held no-darken
    /// lock keeps Locked true, so e.g. going from 0 to 3 while m_noDarkenLocked is 1 leaves Darken
    /// unchanged.
    /// </summary>
    public void ForceLockTo(int stackNumber) {
    	bool wasLocked = Locked;
    	m_locked = stackNumber;
    	if (!wasLocked && Locked) {
			Anim.SetAnimationBool("Darken", true);
		} else if (wasLocked && !Locked) {
			Anim.SetAnimationBool("Darken", false);
		}
    }

	/// <summary>
	/// Fills gaps from startRow upward in two passes: existing gems fall down first, then new gems
	/// are created in the cells still empty.
	/// </summary>
	public IEnumerator Spawn(int startRow, Element[] elements = null) {
		List<Gem> moving = ListPool<Gem>.Get();

		for (int r = startRow; r < BoardLayouts.Height; r++) {
			for (int c = 0; c < BoardLayouts.Width; c++) {
				if (BoardLayouts.IsNullSpace(c, r)) {
					continue;
				}
				Gem g = null;
				if (TryGetAtPosition(c, r, out g)) {
					continue;
				}
				// Searches higher rows of the same column; locked blocks and null spaces are
				// passed over, so a movable gem above them can still fall into this cell.
				for (int j = r + 1; j < BoardLayouts.Height; j++) {
					if (TryGetAtPosition(c, j, out g)) {
						if (g.Block.Locked || BoardLayouts.IsNullSpace(c, j)) {
							g = null;
						} else {
							break;
						}
					}
				}
				if (g != null) {
					// The grid and the gem's Column/Row are updated at once, before any visual
					// movement.
					m_gems[g.Column, g.Row] = null;
					g.Column = c;
					g.Row = r;
					if (!moving.Contains(g)) {
						moving.Add(g);
					}
					m_gems[c, r] = g;
				}
			}
		}

		// Yields one frame for each moved gem not yet at its target, not until every gem arrives.
		for (int i = 0; i < moving.Count; i++) {
			var g = moving[i];
			if (g.transform.position != GetPosition(g.Column, g.Row)) {
				yield return null;
			}
		}
		ListPool<Gem>.Release(moving);

		// New gems appear after SpawnWait, which the multiplier scales.
		var waitUntilTime = Time.time + SpawnWait;
		yield return new WaitWhile(() => Time.time < waitUntilTime);

		for (int r = startRow, e = 0; r < BoardLayouts.Height; r++) {
			for (int c = 0; c < BoardLayouts.Width; c++) {
				Gem g = null;
				if (TryGetAtPosition(c, r, out g)) {
					continue;
				}
				if (BoardLayouts.IsNullSpace(c, r)) {
					continue;
				}
				Element element = null;
				if (elements != null) {
					// Elements are consumed in row-major order of empty cells, so the array needs
					// at least as many entries as there are cells to fill.
					element = elements[e];
				}
				var gem = m_gemFactory.Create(GetSpawnPosition(c, r), Quaternion.identity, c, r, element);
				// The factory result holds the Gem in a child, so the component is fetched from
				// its children.
				g = gem.GetComponentInChildren<Gem>();
				m_gems[c, r] = g;
				e++;
			}
			// With row spawning, each row waits a further SpawnWaitTime, added to the same
			// deadline so delays accumulate.
			if (m_spawnByRows) {
				waitUntilTime += SpawnWaitTime;
				yield return new WaitWhile(() => Time.time < waitUntilTime);
			}
		}
	}

	public void FilterMatches(List<Gem> gems) {
		// Removes in place, so the caller's list is changed.
		gems.RemoveAll(x => !x.Block.MatchingAllowed);
	}
	
	/// <summary>
	/// Calls PreBoardPhase on every gem before any BoardPhase runs, then awaits each gem's
	/// BoardPhase in row-major order, reading the grid live.
	/// </summary>
	public IEnumerator BoardPhase() {

		for (int r = 0; r < BoardLayouts.Height; r++) {
			for (int c = 0; c < BoardLayouts.Width; c++) {
				if (m_gems[c, r] != null) {
					m_gems[c, r].Block.Behaviour.PreBoardPhase();
				}
			}
		}

		for (int r = 0; r < BoardLayouts.Height; r++) {
			for (int c = 0; c < BoardLayouts.Width; c++) {
				if (m_gems[c, r] != null) {
					yield return m_gems[c, r].Block.Behaviour.BoardPhase();
				}
			}
		}
	}

	public List<Gem> GetCurrentGems() {
		List<Gem> gems = new List<Gem>();
		foreach (Gem gem in Gems) {
			if (gem != null) {
				gems.Add(gem);
			}
		}
		return gems;
	}

	public void ReadyBoard() {
		m_busy = false;
	}

	/// <summary>
	/// Destroys any gem already in the cell but does not update the new gem's Column or Row.
	/// </summary>
	public void SetGemAtIndex(Gem gem, int col, int row) {
		if (m_gems[col, row] != null) {
			Destroy(m_gems[col, row].gameObject);
		}
		m_gems[col, row] = gem;
	}

	public Vector3 GetSpawnPosition(int column, int row) {
		var pos = GetPosition(column, row);
		return pos;
	}

	/// <summary>
	/// Cells are spaced BlockWidth + Padding apart in the parent's local space; e.g. width 1 and
	/// padding 0.1 put column 3 at local x 3.3 before the world transform.
	/// </summary>
	public Vector3 GetPosition(int column, int row) {
		var pos = new Vector3(BlockWidth * column + Padding * column, BlockWidth * row + Padding * row, 0);
		return BoardParent.transform.TransformPoint(pos);
	}

	/// <summary>
	/// Extends half a cell beyond the centres of cells (0,0) and (Width-1, Height-1) so the rect
	/// covers whole cells.
	/// </summary>
	public Rect GetBoardBounds() {
		float halfBlockDist = (BlockWidth + Padding)/2;
        Vector3 tl = GetPosition(0, 0) - new Vector3(halfBlockDist, halfBlockDist, 0);
        Vector3 br = GetPosition(BoardLayouts.Width - 1, BoardLayouts.Height - 1) + new Vector3(halfBlockDist, halfBlockDist, 0);
		return Rect.MinMaxRect(tl.x, tl.y, br.x, br.y);
	}

	/// <summary>
	/// Plane through three corner cell centres, in world space.
	/// </summary>
	public Plane GetBoardPlane() {
		var tl = GetPosition(0, 0);
        var tr = GetPosition(BoardLayouts.Width - 1, 0);
        var br = GetPosition(BoardLayouts.Width - 1, BoardLayouts.Height - 1);
		return new Plane(tl, tr, br);
	}

	/// <summary>
	/// Unlike GetAtPosition, this assumes m_gems is allocated.
	/// </summary>
	bool TryGetAtPosition(int column, int row, out Gem gem) {
        gem = null;
        if (column >= 0 
            && column < m_gems.GetLength(0)
            && row >= 0
			&& row < m_gems.GetLength(1)) {
            gem = m_gems[column, row];
            return gem != null;
        }
        return false;
    }

	public Gem GetAtPosition(int column, int row) {
		if (m_gems != null && column >= 0 
			&& column < m_gems.GetLength(0)
			&& row >= 0 
			&& row < m_gems.GetLength(1)) {
			return m_gems[column, row];
		}
		return null;
	}

	/// <summary>
	/// Recursive flood fill over all eight neighbours; with match false it collects every connected
	/// gem. The Contains check stops revisits, and recursion depth grows with the size of the
	/// group.
	/// </summary>
	void GetMatchingAdjacent(Gem gem, bool match, ref List<Gem> adjacent) {
		Gem g = null;
		int r = gem.Row;
		int c = gem.Column;
		for (int i = 0; i < AdjacentOffsets.Length; i += 2) {
			int col = c + AdjacentOffsets[i];
			int row = r + AdjacentOffsets[i + 1];
			if (TryGetAtPosition(col, row, out g)) {
				if (!match || gem.Matches(g)) {
					if (!adjacent.Contains(g)) {
						adjacent.Add(g);
						GetMatchingAdjacent(g, match, ref adjacent);
					}
				}
			}
		}
	}

	public List<Gem> GetMatchingAdjacent(Gem gem) {
		// Seeding with the start gem puts it first and keeps the fill from revisiting it.
		List<Gem> adjacent = new List<Gem>(){ gem };
		GetMatchingAdjacent(gem, true, ref adjacent);
		return adjacent;
	}

	public List<Gem> GetAround(Gem gem, int radius) {
		return GetAround(gem.Row, gem.Column, radius);
	}

	/// <summary>
	/// Gathers rings 0 through radius from SpiralAroundPattern; capacity is (2r+1)^2, e.g. 25 for
	/// radius 2.
	/// </summary>
	public List<Gem> GetAround(int row, int col, int radius) {
		Gem a = null;
		int size = (radius * 2) + 1;
		int count = (int)Mathf.Pow(size, 2);
		var pattern = new SpiralAroundPattern(col, row);
		var gems = new List<Gem>(count);
		for (var r = 0; r <= radius; r++) {
			foreach (var coords in pattern.Around(r)) {
				if (TryGetAtPosition(coords.Column, coords.Row, out a)) {
					gems.Add(a);
				}
			}
		}
		return gems;
	}

	public List<Gem> GetAdjacent(Gem gem) {
		// This overload includes the gem itself first; the (row, col) overload does not.
		List<Gem> adj = new List<Gem>(){ gem };
		Gem g = null;
		int r = gem.Row;
		int c = gem.Column;
		for (int i = 0; i < AdjacentOffsets.Length; i += 2) {
			int col = c + AdjacentOffsets[i];
			int row = r + AdjacentOffsets[i + 1];
			if (TryGetAtPosition(col, row, out g)) {
				if (!adj.Contains(g)) {
					adj.Add(g);
				}
			}
		}
		return adj;
	}

	public List<Gem> GetAdjacent(int row, int col) {
		List<Gem> adj = new List<Gem>();
		Gem g = null;
		for (int i = 0; i < AdjacentOffsets.Length; i += 2) {
			int c = col + AdjacentOffsets[i];
			int r = row + AdjacentOffsets[i + 1];
			if (TryGetAtPosition(c, r, out g)) {
				if (!adj.Contains(g)) {
					adj.Add(g);
				}
			}
		}
		return adj;
	}

	public List<Gem> GetDirectAdjacent(int row, int col) {
		List<Gem> adj = new List<Gem>();
		Gem g = null;
		for (int i = 0; i < DirectAdjacentOffsets.Length; i += 2) {
			int c = col + DirectAdjacentOffsets[i];
			int r = row + DirectAdjacentOffsets[i + 1];
			if (TryGetAtPosition(c, r, out g)) {
				if (!adj.Contains(g)) {
					adj.Add(g);
				}
			}
		}
		return adj;
	}

	public List<Gem> GetDiagonals(int row, int col) {
		List<Gem> adj = new List<Gem>();
		Gem g = null;
		for (int i = 0; i < Diagonals.Length; i += 2) {
			int c = col + Diagonals[i];
			int r = row + Diagonals[i + 1];
			if (TryGetAtPosition(c, r, out g)) {
				if (!adj.Contains(g)) {
					adj.Add(g);
				}
			}
		}
		return adj;
	}

	/// <summary>
	/// Out-of-range rows give an empty list, and null cells are skipped.
	/// </summary>
	public List<Gem> GetRow(int row) {
		int columns = m_gems.GetLength(0);
		var rowGems = new List<Gem>(columns);

		if (row < 0 || row >= BoardLayouts.Height) {
		    return rowGems;
		}

		for (int c = 0; c < columns; c++) {
			var g = m_gems[c, row];
			if (g != null) {
				rowGems.Add(g);
			}
		}
		return rowGems;
	}

	public List<Gem> GetColumn(int column) {
		int rows = m_gems.GetLength(1);
		var columnGems = new List<Gem>(rows);

		if (column < 0 || column >= BoardLayouts.Width) {
		    return columnGems;
		}

		for (int r = 0; r < rows; r++) {
			var g = m_gems[column, r];
			if (g != null) {
				columnGems.Add(g);
			}
		}
		return columnGems;
	}

	public List<Gem> GetRightAndLeft(int row, int col, int desiredReturnCount) {
		int count = desiredReturnCount;
		var rightAndLeft = new List<Gem>(count);

		if (col < 0 || col >= BoardLayouts.Width) {
		    return rightAndLeft;
		}

		// count/2 is integer division, so 3 covers offsets -1..1 and 4 covers -2..2, five cells;
		// only col is range-checked, so row must already be valid.
		for (int r = Mathf.RoundToInt(count / 2 * -1); r < Mathf.RoundToInt(count / 2) + 1; r++) {
			if (col + r < 0 || col + r >= BoardLayouts.Width) continue; //NOTE: Need this to account for items that are furthest apart
			var g = m_gems[col + r, row];
			if (g != null) {
				rightAndLeft.Add(g);
			}
		}
		return rightAndLeft;
	}

	public List<Gem> GetAboveAndBelow(int row, int col, int desiredReturnCount) {
		int count = desiredReturnCount;
		var aboveAndBelow = new List<Gem>(count);

		if (row < 0 || row >= BoardLayouts.Height) {
		    return aboveAndBelow;
		}

		// Same offset range as GetRightAndLeft; here only row is checked, so col must already be
		// valid.
		for (int r = Mathf.RoundToInt(count / 2 * -1); r < Mathf.RoundToInt(count / 2) + 1; r++) {
			if (row + r < 0 || row + r >= BoardLayouts.Height) continue; //NOTE: Need this to account for items that are furthest apart
			var g = m_gems[col, row + r];
			if (g != null) {
				aboveAndBelow.Add(g);
			}
		}
		return aboveAndBelow;
	}

	/// <summary>
	/// Clears the cell, detaches the gem and deactivates it without destroying it.
	/// </summary>
	public void DestroyGem(Gem gem) {
		m_gems[gem.Column, gem.Row] = null;
		gem.transform.SetParent(null);
		gem.gameObject.SetActive(false);
	}

	/// <summary>
	/// Recursively collects the group of matching, match-allowed gems; the start gem is added only
	/// if a neighbour reaches it.
	/// </summary>
	public void FindMatches(Gem gem, List<Gem> matches) {
		List<Gem> adjacent = new List<Gem>();
		GetAdjacentMatches(gem, adjacent);
		for (int i = 0, l = adjacent.Count; i < l; i++) {
			Gem adj = adjacent[i];
			if (!matches.Contains(adj)) {
				matches.Add(adj);
				FindMatches(adjacent[i], matches);
			}
		}

	}

	public void GetAdjacentMatches(Gem gem, List<Gem> matches) {
		Gem g = null;
		int c = gem.Column;
		int r = gem.Row;
		for (int i = 0; i < AdjacentOffsets.Length; i += 2) {
			int col = c + AdjacentOffsets[i];
			int row = r + AdjacentOffsets[i + 1];
			if (TryGetAtPosition(col, row, out g) && gem.Matches(g) && g.Block.MatchingAllowed && !matches.Contains(g)) {
				matches.Add(g);
			}
		}
	}

	public bool CheckMatch(Gem gem, List<Gem> matches) {
		// desiredType comes from the same gem, so the identifier test always passes and the result
		// is true exactly when gem is not yet in matches.
		Element.Type desiredType = gem.Element.Identifier;
		if (!matches.Contains(gem)) {
			if (gem.Element.Identifier == desiredType) {
				return true;
			}
		}
		return false;
	}

	public bool CheckAdjacent(Gem gem1, Gem gem2, bool ignoreDiagonal = false) {
		return CheckAdjacent(gem1, gem2.Row, gem2.Column, ignoreDiagonal);
	}

	public bool CheckAdjacent(Gem gem1, int row, int column, bool ignoreDiagonal = false) {
		// A step of 4 visits only the direct neighbours in AdjacentOffsets.
		int rate = ignoreDiagonal ? 4 : 2;
		int c = gem1.Column;
		int r = gem1.Row;
		for (int i = 0; i < AdjacentOffsets.Length; i += rate) {
			int col = c + AdjacentOffsets[i];
			int cr = r + AdjacentOffsets[i + 1];
			if (row == cr && column == col) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Takes gems that are not PowerGem and have no special behaviour, shuffles them and trims to
	/// numRequired; fewer are returned when too few qualify.
	/// </summary>
	public List<Gem> GetRandomStandardGems(int numRequired) {
		var requiredGems = new List<Gem>();

		for (int i = 0; i < BoardLayouts.Height; i++) {//y
			for (int j = 0; j < BoardLayouts.Width; j++) {//x
				var gem = m_gems[j,i];
				if (gem != null && !(gem.Block is Blocks.PowerGem) && !gem.Block.HasSpecialBehaviour) {
					requiredGems.Add(gem);
				}
			}
		}

		requiredGems.Shuffle();
		if (requiredGems.Count > numRequired) {
			requiredGems.RemoveRange(numRequired, requiredGems.Count - numRequired);
		}

		return requiredGems;
	}

	public List<Gem> GetRandomStandardGems(int numRequired, Element.Type type) {
		var requiredGems = new List<Gem>();

		for (int i = 0; i < BoardLayouts.Height; i++) {//y
			for (int j = 0; j < BoardLayouts.Width; j++) {//x
				var gem = m_gems[j,i];
				if (gem != null && !(gem.Block is Blocks.PowerGem) && !gem.Block.HasSpecialBehaviour && gem.Element.Identifier == type) {
					requiredGems.Add(gem);
				}
			}
		}

		requiredGems.Shuffle();
		if (requiredGems.Count > numRequired) {
			requiredGems.RemoveRange(numRequired, requiredGems.Count - numRequired);
		}

		return requiredGems;
	}

	public bool MovesAvailable() {
		bool movesAvailable = false;

		for (int i = 0; i < BoardLayouts.Height; i++) {//y
			for (int j = 0; j < BoardLayouts.Width; j++) {//x
				var gem = m_gems[j,i];
				if (gem != null && gem.Block.MatchingAllowed) {
					movesAvailable = true;
					// Exits only the inner loop; the outer loop keeps scanning, but the result can
					// no longer change.
					break;
				}
			}
		}

		return movesAvailable;
	}

	/// <summary>
	/// Dividing shortens the waits: with a step of 2, one call halves both spawn delays.
	/// </summary>
	public void IncreaseWaitTimeMultiplier() {
		WaitTimeMultiplier /= WaitTimeMultiplierStep;
	}

	public void ResetWaitTimes() {
		WaitTimeMultiplier = 1f;
	}
}
