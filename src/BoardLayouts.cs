/*
 * Builds the starting board from the layout named in the BattleContext: each cell becomes a
 * standard, random or power gem placed on the Board, or is marked as null space with no gem.
 * Random cells take their element from a Perlin noise grid, so neighbouring cells tend to share
 * elements. Width and Height must be set before Initialise, since they size both the null-space
 * grid and the noise grid.
 */
using System;
using System.Collections;
using MelriLor.Core;
using UnityEngine;

public class BoardLayouts : SceneSingleton<BoardLayouts>
{
    public int Width;
    public int Height;

    public IEnumerator Initialise()
    {
        BoardLayout layout = null;
        // Without a BattleContext nothing is built and the null-space grid stays unallocated.
        if (Singleton<BattleContext>.Exists) {
            var resource = GameManifest.Instance.BoardLayouts.GetLayout(Singleton<BattleContext>.Instance.BoardLayout);
            yield return resource.Retain();
            layout = resource.Asset;
        } else {
            MM.Log.DebugYellow("Could not find board layout bundle!");
            yield break;
        }
        
        // Dropping the cached grid makes each Initialise draw a fresh noise offset.
        PerlinNoiseCached = null;

        m_null = new bool[Width, Height];

        // count advances on every cell, NONE cells included, so it is the running cell index into
        // the noise grid.
        int count = 0;
        for (int r = 0; r < layout.columns2.Length; ++r)
        {
            for (int c = 0; c < layout.columns2[r].rows.Length; ++c)
            {
                var boardGem = layout.columns2[r].rows[c];

                var spawnPosition = SceneSingleton<Board>.Instance.GetSpawnPosition(c, r);
                var element = Elements.CreateByIndex((int)boardGem.ElementType);
                Gem gemComponent = null;
                GameObject go;
                // Any identifier other than STANDARD, RANDOM or NONE is passed to the factory as a
                // power gem identifier.
                if (boardGem.Identifier == "STANDARD") {
                    go = SceneSingleton<GemFactory>.Instance.Create(spawnPosition, Quaternion.identity, c, r, element);
                } else if (boardGem.Identifier == "RANDOM") {
                    element = Elements.CreateByIndex(PerlinNoise[count]);
                    go = SceneSingleton<GemFactory>.Instance.Create(spawnPosition, Quaternion.identity, c, r, element);
                } else if (boardGem.Identifier == "NONE") {
                    m_null[c, r] = true;
                    count++;
                    continue;
                } else {
                    go = SceneSingleton<GemFactory>.Instance.CreatePowerGem(boardGem.Identifier, boardGem.ElementType, c, r);
                }
                gemComponent = go.GetComponentInChildren<Gem>();
                SceneSingleton<Board>.Instance.SetGemAtIndex(gemComponent, c, r);
                if (boardGem.BlockBehaviour != null) {
                    // A copy of the behaviour asset is built onto the gem's block, and the gem is
                    // moved straight to its board position rather than its spawn position.
                    var behaviour = UnityEngine.Object.Instantiate(boardGem.BlockBehaviour);
                    gemComponent.Block.Behaviour = behaviour.Construct(gemComponent.Block);
                    gemComponent.transform.position = SceneSingleton<Board>.Instance.GetPosition(gemComponent.Column, gemComponent.Row);
                }

                go.SetActive(false);
                count++;
            }
        }
    }

    private int[] PerlinNoiseCached;
    private int[] PerlinNoise
    {
        get
        {
            if (PerlinNoiseCached != null)
                return PerlinNoiseCached;

            int[] values = new int[Width * Height];
            // The random offset shifts where the grid samples the noise and the 0.3 spacing keeps
            // neighbours close. y starts at -1 so the first index gives row 0; with Width 7, index
            // 8 samples x 1, y 1.
            float offset = UnityEngine.Random.Range(10f, 100f);
            float scale = 0.3f;
            float y = -1f;

            for (int index = 0; index < values.Length; ++index)
            {
                float x = index % Width;
                if (x == 0f)
                {
                    ++y;
                }
                float noise = Mathf.PerlinNoise(x * scale + offset, y * scale + offset);
                // Buckets the noise into element indices 0 to 4; a noise of 0.5, for example,
                // gives 2.
                if (noise < 0.3)
                {
                    values[index] = 0;
                }
                else if (noise < 0.45)
                {
                    values[index] = 1;
                }
                else if (noise < 0.55)
                {
                    values[index] = 2;
                }
                else if (noise < 0.7)
                {
                    values[index] = 3;
                }
                else
                {
                    values[index] = 4;
                }
            }

            PerlinNoiseCached = values;
            return values;
        }
    }

    private bool[,] m_null;
    public bool IsNullSpace(int column, int row)
    {
        return (m_null[column, row]);
    }

    public void SetAsNullSpace(int column, int row, bool value)
    {
        m_null[column, row] = value;
    }
}
