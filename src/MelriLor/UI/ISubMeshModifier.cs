/*
 * Implementers change a sub-mesh's vertex data through the helper they are given.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.UI
{
    public interface ISubMeshModifier
    {
        void ModifySubMesh(SubmeshVertexHelper verts);
    }
}
