using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Toggles a group of GameObjects together as one visual element.
/// </summary>
public class MonsterSkillLevel : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> m_activeObjects;

    /// <summary>
    /// Control if the objects show or not
    /// </summary>
    public void SetActive(bool active)
    {
        m_activeObjects.ForEach(x => x.SetActive(active));
    }
}
