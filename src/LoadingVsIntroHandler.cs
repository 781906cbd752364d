/*
 * Versus screen shown while entering a battle. On enable it points its resource loaders at the
 * first player monster, the first opponent of the first wave and the battle background, and Hide
 * plays its exit animation.
 */
using System.Collections;
using System.Collections.Generic;
using Definitions;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class LoadingVsIntroHandler : MonoBehaviour
{
	[SerializeField]
	private GameObjectResourceLoader m_playerMonsterPortraitLocator;

	[SerializeField]
	private GameObjectResourceLoader m_playerMonsterLogoLocator;

	[SerializeField]
	private GameObjectResourceLoader m_opponentMonsterPortraitLocator;

	[SerializeField]
	private GameObjectResourceLoader m_opponentMonsterLogoLocator;

	[SerializeField]
	private SpriteResourceLoader m_blurBG1;

	[SerializeField]
	private SpriteResourceLoader m_blurBG2;

	[SerializeField]
	private Animator m_animator;

	/// <summary>
	/// Needs at least one player monster and one wave with an opponent; both blurred backgrounds
	/// use the same enemy attack image.
	/// </summary>
	private void OnEnable()
	{
		BattleContext context = Singleton<BattleContext>.Instance;
		MonsterDefinition monsterDefinition = context.PlayerMonsterDefinitions[0];
		var playerMonsterResource = monsterDefinition.Payload.GetGraphics(monsterDefinition);

		m_playerMonsterPortraitLocator.Resource = playerMonsterResource.BattlePortrait;
		m_playerMonsterLogoLocator.Resource = playerMonsterResource.MonsterLogo;

		MonsterDefinition opponentMonsterDefinition = context.Waves[0].OpponentMonsters[0];
		var opponentMonsterResource = opponentMonsterDefinition.Payload.GetGraphics(opponentMonsterDefinition);

		m_opponentMonsterPortraitLocator.Resource = opponentMonsterResource.BattlePortrait;
		m_opponentMonsterLogoLocator.Resource = opponentMonsterResource.MonsterLogo;

		var backgroundGraphics = BackgroundsManifest.GetBackgroundGraphicsByName( context.BackgroundId );

		m_blurBG1.Resource = backgroundGraphics.EnemyAttackBackground;
		m_blurBG2.Resource = backgroundGraphics.EnemyAttackBackground;
	}

	/// <summary>
	/// Holds the screen for one second, triggers Hide, then waits until the GameObject is
	/// deactivated, so it only ends once something turns the object off.
	/// </summary>
	public IEnumerator Hide()
	{
		yield return new WaitForSeconds( 1 );

		m_animator.SetTrigger( "Hide" );

		yield return new WaitWhile( () => gameObject.activeSelf );
	}
}
