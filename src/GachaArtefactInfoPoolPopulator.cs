/*
 * Shows each artefact in the player's gacha pool as an ArtefactGachaItem row under this object. On
 * each enable the row pool is grown or shrunk to the artefact count and row i is filled from
 * artefact i, so rows are reused across enables.
 */
using System.Collections.Generic;
using UnityEngine;

public class GachaArtefactInfoPoolPopulator : MonoBehaviour
{
    [SerializeField]
    private ArtefactGachaItem m_artefactPrefab;

    private List<ArtefactGachaItem> m_arteFactPool = new List<ArtefactGachaItem>();

    private void OnEnable()
    {
        List<GachaArtefact> artefacts = PlayerState.Instance.Gacha.Artefacts;
        ResizePool(artefacts.Count);

        for (int i = 0; i < artefacts.Count; ++i)
        {
            GachaArtefact artefact = artefacts[i];
            m_arteFactPool[i].Populate(artefact.Artefact, (int)artefact.Count);
        }
    }
    private void ResizePool(int count)
    {
        int origSize = m_arteFactPool.Count;

        if (count > origSize)
        {
            for (int i = origSize; i < count; ++i)
            {
                ArtefactGachaItem NewItem = Instantiate(m_artefactPrefab);
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position.
                NewItem.transform.SetParent(transform, false);

                m_arteFactPool.Add(NewItem);
            }
        }
        else if (count < origSize)
        {
            // Trimming runs from the end so RemoveAt never shifts rows still to visit; with 5 rows
            // and 2 artefacts, rows 4, 3 and 2 are destroyed.
            for (int i = origSize - 1; i >= count; --i)
            {
                Destroy(m_arteFactPool[i].gameObject);
                m_arteFactPool.RemoveAt(i);
            }
        }
    }
}
