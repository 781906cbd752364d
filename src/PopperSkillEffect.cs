/*
 * Holds an inspector-assigned sprite renderer for a skill effect; it has no behaviour of its own.
 */
using UnityEngine;


public class PopperSkillEffect : MonoBehaviour {
	
	/* inspector */
    public SpriteRenderer FXSprite;
}
