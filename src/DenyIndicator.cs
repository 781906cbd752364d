/*
 * Holds a sprite renderer and an attack sprite for a deny icon.
 */
using UnityEngine;

public class DenyIndicator : MonoBehaviour 
{
	public SpriteRenderer Icon;
	public Sprite AttackIcon;
} 
