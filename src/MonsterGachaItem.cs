/*
 * Fills one list row with a monster's lowest-tier avatar, its localized name and an owned count.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterGachaItem : MonoBehaviour
{
    [SerializeField] private GameObjectResourceLoader m_monsterImage;
    [SerializeField] private Text m_monsterName;
    [SerializeField] private Text m_monsterCount;

    public void Populate(Definitions.MonsterDescription monster, int count)
    {
        var mfgx = MonsterFactory.GetMonsterPayload(monster.Identifier);
        var lowestGraphicTier = mfgx.TierGraphics[0];
        m_monsterImage.Resource = lowestGraphicTier.AvatarPortrait;
        // A count of 3 shows "x 3".
        m_monsterCount.text = "x " + count;

        // The name is looked up with the key "ID_" followed by the identifier.
        m_monsterName.SetText("ID_" + monster.Identifier);
    }
}
