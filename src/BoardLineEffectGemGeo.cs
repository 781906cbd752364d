/*
 * Builds one combined mesh with a copy of an effect template's mesh for every board cell, and
 * passes per-gem data to its shader through UV channel 1. Initialise must run first. It copies the
 * template material, merges the copies into a dynamic mesh on a new child object, and sizes the UV
 * list at four entries per copy. After that, each use runs ResetGemData, then AddGemData for each
 * gem, then CommitGemData. m_currentGemIndex tracks the next free copy between these calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoardLineEffectGemGeo
{
    Material m_material;
    GameObject m_combinedGO;
    Mesh m_mesh;
    List<Vector4> m_uvData;
    Board m_board;

    int m_currentGemIndex;
    /// <summary>
    /// Number of UV entries written for each gem; the UV list is sized as if every template copy
    /// has this many vertices.
    /// </summary>
    int m_vertsPerGem = 4;

    public Material Material { get { return m_material; } }

    void Awake()
    {
        m_currentGemIndex = 0;
    }
    
    public void Initialise(Board board, GameObject parent, GameObject effectTemplate)
    {
        // A second call returns here, so the mesh, material and UV list are built only once per
        // instance.
        if (m_mesh != null)
        {
            return;
        }

        // Get the gems.
        Gem[,] gems = board.GetGems;

        // Create a new mesh for our board
        m_mesh = new Mesh();

        // Grab the material from our effect template
        m_material = new Material(effectTemplate.GetComponent<Renderer>().sharedMaterial);

        // Grab the mesh filter from our effect template
        MeshFilter meshFilter = effectTemplate.GetComponent<MeshFilter>();

        // Create our combine
        CombineInstance[] combinedInstance = new CombineInstance[board.BoardLayouts.Height * board.BoardLayouts.Width];
        // One copy per cell, so a 6 by 7 board gives 42 copies.
        for(int i = 0; i < (board.BoardLayouts.Height * board.BoardLayouts.Width); ++i)
        {
            combinedInstance[i].mesh = meshFilter.sharedMesh;
            combinedInstance[i].transform = effectTemplate.transform.localToWorldMatrix.inverse;
        }

        if (m_combinedGO == null)
        {
            // Create a new game object to store this mesh
            m_combinedGO = new GameObject("BoardLinesEffectGeo");
            m_combinedGO.transform.parent = parent.transform;
            m_combinedGO.layer = effectTemplate.gameObject.layer;
            m_combinedGO.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = m_combinedGO.AddComponent<MeshRenderer>();
            // The renderer uses the copied material, so changes made through Material leave the
            // template's shared material untouched.
            meshRenderer.material = m_material;           
        }

        Mesh workingMesh = new Mesh();
        workingMesh.MarkDynamic();
        m_combinedGO.GetComponent<MeshFilter>().mesh = workingMesh;

        // Combine our meshes, and grab it
        m_combinedGO.GetComponent<MeshFilter>().mesh.CombineMeshes(combinedInstance, true);
        // The combine merges all copies into one submesh; m_mesh is the filter's mesh, which later
        // commits write to.
        m_mesh = m_combinedGO.GetComponent<MeshFilter>().mesh;  

        // Grab our UV data
        Vector4[] uvData = new Vector4[combinedInstance.Length * m_vertsPerGem];
        // Four entries per copy, so 42 copies give 168 entries, all starting at zero until
        // ResetGemData fills them.
        m_uvData = new List<Vector4>(uvData);

        m_board = board;
        ResetGemData();
    }   
    
    public void AddGemData(Gem gem, Vector3 offset, float rotation, float alpha)
    {
        int uvStart = m_currentGemIndex * m_vertsPerGem;
        // Gems beyond the last copy are ignored rather than written out of range.
        if(uvStart >= m_uvData.Count)
        {
            return;
        }

        // Add to our UV list, our world position of the gem
        Vector4 pos = ((Vector4)(gem.transform.position + offset));
        // All four entries get the same value: the world position plus offset in xyz, and the
        // rotation in w.
        for(int i = 0; i < m_vertsPerGem; ++i)
        {
            m_uvData[uvStart + i] = new Vector4(pos.x, pos.y, pos.z, rotation);
        }
        m_currentGemIndex++;
    }

    public void CommitGemData()
    {
        // Update
        m_mesh.SetUVs(1, m_uvData);
        // Passing false keeps the mesh readable on the CPU, so SetUVs can be called again on the
        // next commit.
        m_mesh.UploadMeshData(false);
    }

    public void ResetGemData()
    {
        // Needs m_uvData from Initialise; it also rewinds m_currentGemIndex and uploads the result
        // straight away.
        for(int i = 0; i < m_uvData.Count; ++i)
        {
            // Every slot gets a far position of 9999 on each axis and zero rotation, so copies
            // given no gem this round carry no gem's data.
            m_uvData[i] = new Vector4(9999.0f, 9999.0f, 9999.0f, 0.0f);
        }
        m_currentGemIndex = 0;
        CommitGemData();
    }
}
