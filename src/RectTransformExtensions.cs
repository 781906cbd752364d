/*
 * Builds an axis-aligned world-space Bounds that encloses a RectTransform's four world corners, so
 * a rotated or scaled UI rect yields the smallest box that contains it.
 */
using UnityEngine;

public static class RectTransformExtensions
{
    public static Bounds GetWorldSpaceBounds(this RectTransform transform)
    {
        Vector3[] corners = new Vector3[4];
        // Min starts at float.MaxValue and max at float.MinValue, so the first corner replaces
        // both.
        Vector3 minWorldSapceVertex = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 maxWorldSapceVertex = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        transform.GetWorldCorners(corners);

        for (int i = 0; i < 4; i++)
        {
            minWorldSapceVertex = Vector3.Min(minWorldSapceVertex, corners[i]);
            maxWorldSapceVertex = Vector3.Max(maxWorldSapceVertex, corners[i]);
        }

        Bounds bounds = new Bounds();
        bounds.SetMinMax(minWorldSapceVertex, maxWorldSapceVertex);
        return bounds;
    }
}
