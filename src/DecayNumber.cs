using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Connected to the decay behaviour.
/// Used to inject the decay number into the model
/// </summary>
public class DecayNumber : MonoBehaviour 
{
	public List<Sprite> Numbers;

	public void SetNumber(int number)
	{
		// Out-of-range numbers are ignored and the current sprite stays; Numbers[n] is the sprite
		// shown for n.
		if (number < 0 || number >= Numbers.Count)
			return;

		SpriteRenderer renderer = GetComponent<SpriteRenderer>();
		if (renderer != null)
		{
			renderer.sprite = Numbers[number];
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
