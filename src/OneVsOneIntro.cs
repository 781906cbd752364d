/*
 * Drives the one-on-one intro animation. Init registers this object as the animator's layer-exit
 * callback, stores both monsters' card objects, assigns their cutouts to the portrait loaders and
 * loads both logo assets to copy their sprites. DoAnimSequence then waits for the layer exit and
 * releases the logos, so Init must finish first. ShowPlayerCard and ShowEnemyCard activate the
 * stored card objects.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

public class OneVsOneIntro : MonoBehaviour, IAnimatorLayerExited
{
	public Animator m_animator;

	public GameObjectResourceLoader m_playerPortraitLocator;
	public SpriteRenderer m_playerLogo;

	public GameObjectResourceLoader m_enemyPortraitLocator;
	public SpriteRenderer m_enemyLogo;

    private GameObjectResource m_playerLogoResource = null;
    private GameObjectResource m_enemyLogoResource = null;

    private GameObject m_playerCard;
	private GameObject m_enemyCard;

	private bool m_complete;

	public IEnumerator Init(Monster playerMonster, Monster enemyMonster)
	{
		AnimatorLayerExit exitListener = m_animator.GetBehaviour<AnimatorLayerExit>();
		exitListener.Callback = this;

		m_playerCard = playerMonster.gameObject;
		m_enemyCard = enemyMonster.gameObject;

		MonsterManifest.MonsterGraphics playerMonsterGraphics = playerMonster.Definition.Payload.GetGraphics(playerMonster.Definition);
		MonsterManifest.MonsterGraphics enemyMonsterGraphics = enemyMonster.Definition.Payload.GetGraphics(enemyMonster.Definition);

        m_playerPortraitLocator.Resource = playerMonsterGraphics.PlayerCutout;
        // Both sides use the PlayerCutout graphic.
        m_enemyPortraitLocator.Resource = enemyMonsterGraphics.PlayerCutout;

        m_playerLogoResource = playerMonsterGraphics.MonsterLogo;
        m_enemyLogoResource = enemyMonsterGraphics.MonsterLogo;

        // Each Retain is awaited so the asset is loaded before its Image sprite is read below.
        yield return m_playerLogoResource.Retain();
        yield return m_enemyLogoResource.Retain();

        Image playerLogoImage = m_playerLogoResource.Asset.GetComponent<Image>();
        m_playerLogo.sprite = playerLogoImage.sprite;

        Image enemyLogoImage = m_enemyLogoResource.Asset.GetComponent<Image>();
        m_enemyLogo.sprite = enemyLogoImage.sprite;
    }

	public IEnumerator DoAnimSequence()
	{
		yield return new WaitUntil(() => m_complete);
        // These releases balance the two retains made in Init.
        m_playerLogoResource.Release();
        m_enemyLogoResource.Release();
    }

	public void ShowPlayerCard()
	{
		m_playerCard.SetActive(true);
	}

	public void ShowEnemyCard()
	{
		m_enemyCard.SetActive(true);
	}

	public void OnAnimatorExited(Animator animator)
	{
		// Called through the AnimatorLayerExit behaviour, this ends the wait in DoAnimSequence.
		m_complete = true;
	}
}
