/*
 * Fades a mesh overlay between stacked colours. Show pushes a colour and Hide pops one, and each
 * restarts DoTransition from the material's present colour. The fade runs toward the top colour,
 * or toward full transparency when the stack is empty, after which the object is deactivated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OverlayDarkenator : MonoBehaviour
{
	[SerializeField]
	private MeshRenderer			m_renderer	= null;

	private Material				m_material;
	private Stack<Color>			m_stack = new Stack<Color>();

	void Awake()
	{
		m_material = m_renderer.material;
	}

	public void Show( float duration, Color colour )
	{
		gameObject.SetActive( true );
		m_stack.Push( colour );
		StopAllCoroutines();
		StartCoroutine( DoTransition( duration ) );
	}

	public void Hide( float duration )
	{
		// Each Hide must pair with an earlier Show, because Stack.Pop throws on an empty stack.
		m_stack.Pop();
		StopAllCoroutines();
		StartCoroutine( DoTransition( duration ) );
	}

	IEnumerator DoTransition( float duration )
	{
		bool hiding = m_stack.Count == 0;

		//set start and end colour
		Color startColour				= m_material.color;
		Color endColour					= hiding ? startColour : m_stack.Peek();
		if( hiding )
		{
			endColour.a = 0f;
		}

		//store played start time
		float startTime					= Time.time;
		float endTime					= startTime + duration;
		// Alpha is the elapsed time divided by the duration: with a duration of 0.5, after 0.25
		// seconds it is 0.5. A zero duration skips the loop and sets the end colour at once.
		float invDuration				= 1f / duration;

		//lerp colours
		while( Time.time < endTime)
		{
			float alpha	= ( Time.time - startTime ) * invDuration;
			m_material.color	= Color.Lerp( startColour, endColour, alpha );
			yield return null;
		}

		m_material.color = endColour;
		gameObject.SetActive( !hiding );
	}
}
