/*
 * Sprite-based visual effect that can be tinted, and that removes its own game object DestroyTime
 * seconds after Start.
 */
using UnityEngine;

public class ActiveSkillEffect : MonoBehaviour
{
    public SpriteRenderer FXSprite;
    public string SkillName;
    public float DestroyTime = 1.0f;
    public float EffectTime  = 0.75f;

    public void SetColour(Color colour)
    {
        FXSprite.color = colour;
    }

    void Start()
    {
        Destroy(this.gameObject, DestroyTime);
    }
}
