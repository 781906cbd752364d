/*
 * Shows how many matches are left, from 3 down to 1, with one graphic per count and a text label.
 * It also forwards darkening requests to an OverlayDarkenator using a preset colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchCountAnimator : MonoBehaviour
{
	[SerializeField]
	private	Animator			m_animator	= null;
	[SerializeField]
	private GameObject[]		m_matchesGraphics	= null;
	[SerializeField]
	private Text				m_matchesLeft		= null;

	[SerializeField]
	private OverlayDarkenator	m_darkenator = null;

	[SerializeField]
	private Color				m_darkenatorColor;

	private static	int			s_firstMatch		= Animator.StringToHash( "FirstMatch" );
	private static	int			s_secondaryMatch	= Animator.StringToHash( "SecondaryMatch" );

	//------------------------------------------------------------------------
	// Unity Methods
	//------------------------------------------------------------------------
	//Animation on/off hack to allow dark cards vfx to work correctly
	void OnDisable()
	{
		m_animator.enabled = false;
	}

	//------------------------------------------------------------------------
	// Methods
	//------------------------------------------------------------------------
	public void ShowMatchCount( int count )
	{
		// Counts outside the range 1 to 3 return without changing anything.
		if( count < 1 )
		{
			return;
		}
		
		if( count > 3 )
		{
			return;
		}

		if( count > 1 )
		{
			m_matchesLeft.SetText("MATCHES_LEFT", count);
		}
		else
		{
			m_matchesLeft.SetText("LAST_MATCH");
		}

		// Converts the count to a zero-based index. A count of 3 becomes 2, so only
		// m_matchesGraphics[2] stays active and FirstMatch is set to true; counts of 2 and 1 set
		// it to false.
		count--;

		for( int i = 0; i < m_matchesGraphics.Length; ++i )
		{
			m_matchesGraphics[i].SetActive( i == count );
		}

		gameObject.SetActive( true );
		m_animator.SetBool( s_firstMatch, count == 2 );
		// The animator is enabled only after the object is active. OnDisable switches it off, so
		// each later call enables it again.
		m_animator.enabled = true;
	}

	public void ShowDarkenator( float duration )
	{
		MM.Log.DebugRed("ShowDarkenator");
		m_darkenator.Show( duration, m_darkenatorColor );
	}

	public void HideDarkenator( float duration )
	{
		MM.Log.DebugRed("HideDarkenator");
		m_darkenator.Hide( duration );
	}
}
