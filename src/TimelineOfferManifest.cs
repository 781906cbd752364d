/*
 * Returns one configured offer graphic chosen uniformly at random; the integer Random.Range
 * excludes its upper bound.
 */
using UnityEngine;

public class TimelineOfferManifest : Manifest
{
    [SerializeField]
    private EventOfferGraphics[] m_offerGraphics;

    public EventOfferGraphics GetRandomOfferGraphics()
    {
        int graphicsLength = m_offerGraphics.Length;
        return m_offerGraphics[Random.Range(0, graphicsLength)];
    }
}
