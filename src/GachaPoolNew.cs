/*
 * Shows the badge object while the gacha pool has something new. Clearing the flag does not hide
 * the badge until the next enable.
 */
using UnityEngine;

public class GachaPoolNew: MonoBehaviour
{
    [SerializeField]
    private GameObject m_new;

    private void OnEnable()
    {
        m_new.SetActive(Badges.HasNewThingInGachaPool());
    }

    public void ClearNewThing()
    {
        Badges.MarkNewThingInGachaPool(false);
    }
}
