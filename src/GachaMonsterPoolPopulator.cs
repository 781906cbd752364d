using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one item per gacha monster, reusing instances and only creating or destroying the
/// difference.
/// </summary>
public class GachaMonsterPoolPopulator : MonoBehaviour
{
    [SerializeField]
    private MonsterGachaItem m_monsterPrefab;

    private List<MonsterGachaItem> m_monsterPool = new List<MonsterGachaItem>();

    private void OnEnable()
    {
        List<GachaMonster> monsters = PlayerState.Instance.Gacha.Monsters;
        ResizePool(monsters.Count);

        for (int i = 0; i < monsters.Count; ++i)
        {
            GachaMonster monster = monsters[i];
            m_monsterPool[i].Populate(monster.Monster, (int)monster.Count);
        }
    }
    private void ResizePool(int count)
    {
        int origSize = m_monsterPool.Count;

        if (count > origSize)
        {
            for (int i = origSize; i < count; ++i)
            {
                MonsterGachaItem NewItem = Instantiate(m_monsterPrefab);
                NewItem.transform.SetParent(transform, false);

                m_monsterPool.Add(NewItem);
            }
        }
        else if (count < origSize)
        {
            // Removes from the end so the indices still to be visited stay valid.
            for (int i = origSize - 1; i >= count; --i)
            {
                Destroy(m_monsterPool[i].gameObject);
                m_monsterPool.RemoveAt(i);
            }
        }
    }
}
