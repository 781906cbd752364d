/*
 * Shows the tile backing behind the board's gems, with one static and one animated tile per cell.
 * UpdateBacking shows each cell's tiles only where a gem sits, then bakes the static tiles into a
 * single combined mesh and hides the separate tiles. ShowIntro and ExplodeBoard swap to the
 * animated root to play an Animator trigger; after the intro the static root is shown again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoardBacking : SceneSingleton<BoardBacking>
{
    [SerializeField]
    private GameObject m_staticBackingRoot;
    [SerializeField]
    private GameObject m_animatedBackingRoot;
    [SerializeField]
    private List<GameObject> m_staticBacking;
    [SerializeField]
    private List<GameObject> m_animatedBacking;

    private GameObject m_combinedGO;
    private Board m_board;

    private static int s_introTrigger = Animator.StringToHash("Intro");
    private static int s_endState = Animator.StringToHash("End");
    [SerializeField]
    private float m_gemSlamInDelay = 1.05f;
    private static int s_boardExplode = Animator.StringToHash("BoardExplode");
    private Board Board
    {
        get
        {
            // Looked up lazily so the Board singleton only has to exist when the backing is first
            // used.
            if (m_board == null)
            {
                m_board = SceneSingleton<Board>.Instance;
            }

            return m_board;
        }
    }
    
    private int GetBackingIndex(int x, int y)
    {
        int width = Board.BoardLayouts.Width;
        // Row-major: with a width of 8, cell (2, 1) maps to index 10, so both backing lists must
        // follow this order.
        return (y * width) + x;
    }

    public void UpdateBacking()
    {
        int backingCount = 0;
        for (int r = 0; r < Board.BoardLayouts.Height; r++)
        {
            for (int c = 0; c < Board.BoardLayouts.Width; c++)
            {
                var gem = Board.GetGems[c, r];
                var index = GetBackingIndex(c, r);

                // A Gem converts to bool, so an empty cell hides both of its tiles.
                m_staticBacking[index].SetActive(gem);
                m_animatedBacking[index].SetActive(gem);

                if (gem != null)
                    backingCount++;
            }
        }

        if (m_staticBacking.Count > 0)
        {
            var filters = m_staticBackingRoot.GetComponentsInChildren<MeshFilter>();
            CombineInstance[] combineInstances = new CombineInstance[backingCount];
            for (int i = 0; i < backingCount; ++i)
            {
                if (!filters[i].gameObject.activeSelf)
                    continue;

                combineInstances[i].mesh = filters[i].sharedMesh;
                combineInstances[i].transform = filters[i].transform.localToWorldMatrix;
            }

            // The combined object is built once, placed under the static root on its layer and
            // given a copy of the first static tile's material; later calls only replace its mesh.
            if (m_combinedGO == null)
            {
                m_combinedGO = new GameObject("StaticBoardCombined");
                m_combinedGO.transform.parent = m_staticBackingRoot.transform;
                m_combinedGO.layer = m_staticBackingRoot.gameObject.layer;

                m_combinedGO.AddComponent<MeshFilter>();
                var combinedMesh = m_combinedGO.AddComponent<MeshRenderer>();
                var mesh = m_staticBacking[0].GetComponent<MeshRenderer>();
                combinedMesh.material = new Material(mesh.sharedMaterial);
            }

            m_combinedGO.GetComponent<MeshFilter>().mesh = new Mesh();
            m_combinedGO.GetComponent<MeshFilter>().mesh.CombineMeshes(combineInstances);
            m_combinedGO.gameObject.active = true;
            for (int i = 0; i < m_staticBacking.Count; ++i)
                m_staticBacking[i].SetActive(false);
        }
    }

    private IEnumerator WaitForBackingAnimationComplete(Animator animator)
    {
        // Polls each frame until layer 0 reaches the End state, then hands display back to the
        // static tiles.
        yield return new WaitUntil(() => { return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == s_endState; });

        m_animatedBackingRoot.SetActive(false);
        m_staticBackingRoot.SetActive(true);
    }

    public IEnumerator ShowIntro()
    {
        m_staticBackingRoot.SetActive(false);
        m_animatedBackingRoot.SetActive(true);

        var animator = m_animatedBackingRoot.GetComponent<Animator>();
        animator.SetTrigger(s_introTrigger);

        // Not awaited: the board intro starts after m_gemSlamInDelay seconds while the backing may
        // still be animating, and ShowIntro finishes only when Board.DoIntroSeq does.
        StartCoroutine(WaitForBackingAnimationComplete(animator));
        yield return new WaitForSeconds(m_gemSlamInDelay);
        yield return Board.DoIntroSeq();
    }

    public void ExplodeBoard()
    {
        m_staticBackingRoot.SetActive(false);
        m_animatedBackingRoot.SetActive(true);
        var animator = m_animatedBackingRoot.GetComponent<Animator>();
        animator.SetTrigger(s_boardExplode);
        Board.gameObject.SetActive(false);
    }
}
