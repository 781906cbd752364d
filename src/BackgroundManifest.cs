/*
 * Holds one named background and its battle, monster-select and enemy-attack graphics, which
 * BackgroundsManifest returns when that name is looked up.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Manifests/Background")]
public class BackgroundManifest : Manifest
{
	// Backgrounds

	public string Name;
	
	public BackgroundGraphics Graphics;

	[System.Serializable]
	public class BackgroundGraphics
	{
		public GameObjectResource BattleBackground;
		public SpriteResource MonsterSelectBackground;
		public SpriteResource EnemyAttackBackground;
	}
}
