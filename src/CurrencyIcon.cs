/*
 * Sets the currency type's icon from the game manifest and writes the amount with a plus sign, so
 * 25 shows as "+25".
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor;

public class CurrencyIcon : MonoBehaviour
{
    [SerializeField]
    private Text m_value;

    [SerializeField]
    private SpriteResourceLoader m_icon;

    public void Init(RewardsManifest.CurrencyType type, int amount)
    {
        m_icon.Resource = GameManifest.Instance.Rewards.GetCurrencyByIdentifier(type);
        m_value.text = string.Format("+{0}", amount);
    }
}
