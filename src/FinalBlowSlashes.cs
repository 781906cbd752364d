/*
 * Plays the final-blow sequence against a target monster card. Initialise spawns the blood effects
 * from the scene pool, Show stores the target and activates the object, and Finish drives the
 * player card's damage number and transition before firing the Finale trigger. The shake and blood
 * methods use the stored target, so Show must run before them, and Initialise must run before
 * DoBloodyEffects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FinalBlowSlashes : MonoBehaviour
{
	[SerializeField]
	private	GameObject		m_bloodSpurtPrefab			= null;
	[SerializeField]
	private GameObject		m_bloodVignettePrefab		= null;

	private GameObject		m_bloodSpurt				= null;
	private GameObject		m_bloodVignette				= null;

	[SerializeField]
	private Animator		m_animator					= null;
	[SerializeField]
	private AnimTweenTarget	m_tween						= null;

	private Monster			m_targetMonster				= null;
	private MonsterRumbler	m_targetMonsterRumbler		= null;

	[SerializeField]
	private float			m_cameraShakeDuration		= 1f;
	[SerializeField]
	private float			m_finishWaitDuration		= 3f;
	[SerializeField]
	private float			m_damageNumberTweenDelay	= 1f;

	private static int		s_weakAnim					= Animator.StringToHash( "Weak" );
	private static int		s_mediumAnim				= Animator.StringToHash( "Medium" );
	private static int		s_strongAnim				= Animator.StringToHash( "Strong" );

	//-----------------------------------------------------------------------
	// Method
	//-----------------------------------------------------------------------
	public void Initialise()
	{
		// The spurt is spawned under this object's parent, while the vignette is spawned with no
		// parent given.
		m_bloodSpurt	= SceneSingleton<ObjectPool>.Instance.Spawn( m_bloodSpurtPrefab, transform.parent, false );
		m_bloodVignette	= SceneSingleton<ObjectPool>.Instance.Spawn( m_bloodVignettePrefab );
	}

	public void Show( Monster target )
	{
		m_targetMonster = target;

		gameObject.SetActive( true );
	}

	public IEnumerator Finish( bool hasPowerGems )
	{
		if( !hasPowerGems )
		{
			SceneSingleton<Battle>.Instance.PlayerMonster.MonstersCard.UpdateFinalBlowDamageNumber();
		}

		// Waits m_damageNumberTweenDelay seconds (1 by default) so the damage number has time to
		// change before the card transition starts.
		yield return new WaitForSeconds( m_damageNumberTweenDelay );

		yield return SceneSingleton<Battle>.Instance.PlayerMonster.MonstersCard.FinalBlowTransition( m_tween );

		m_animator.SetTrigger( "Finale" );
		// Holds for m_finishWaitDuration seconds (3 by default) so a caller waiting on Finish also
		// waits through the finale.
		yield return new WaitForSeconds( m_finishWaitDuration );
	}

	public void DoWeakCardRumble(float duration)
	{
		if (m_targetMonsterRumbler == null)
		{
			return;
		}

		m_targetMonsterRumbler.DoWeakRumble(duration);
	}

	public void DoNormalCardRumble(float duration)
	{
		if (m_targetMonsterRumbler == null)
		{
			return;
		}

		m_targetMonsterRumbler.DoNormalRumble(duration);
	}

	public void DoStrongCardRumble(float duration)
	{
		if (m_targetMonsterRumbler == null)
		{
			return;
		}

		m_targetMonsterRumbler.DoStrongRumble(duration);
	}

	public void WeakCameraShake(float duration)
	{
		SceneSingleton<CameraShake>.Instance.DoWeakShake(duration);
		m_targetMonster.MonstersCard.Flash();
	}

	public void NormalCameraShake(float duration)
	{
		SceneSingleton<CameraShake>.Instance.DoNormalShake(duration);
		m_targetMonster.MonstersCard.Flash();
	}

	public void StrongCameraShake(float duration)
	{
		SceneSingleton<CameraShake>.Instance.DoStrongShake(duration);
		m_targetMonster.MonstersCard.Flash();
	}

	public void DoBloodyEffects()
	{
		m_bloodSpurt.SetActive( true );
		m_bloodVignette.SetActive( true );

		SceneSingleton<CameraShake>.Instance.DoStrongShake(m_cameraShakeDuration);
		// The target card's own blood vignette is hidden while the pooled vignette shows. The card
		// is then forced into its dead state before the player card finishes the blow.
		m_targetMonster.MonstersCard.HideBloodVignette();

		//force dead state
		m_targetMonster.MonstersCard.ForceDeadState();

		SceneSingleton<Battle>.Instance.PlayerMonster.MonstersCard.FinishFinalBlow();

		SceneSingleton<BoardBacking>.Instance.ExplodeBoard();
	}
}
