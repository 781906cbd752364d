using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of tier stars: how many show, how far they are filled (a fraction fills the last star in
/// part) and which one is highlighted. Changes are applied to the images on Update.
/// </summary>
[Serializable]
public class StarContainer
{
	public Image[] InnerStars;
	public Image[] OuterStars;
	public GameObject[] Highlights;

	public int Stars;
	public float FilledStars;
	public int HighlightedStar = -1;

	public void SetStarAlpha(int index, float alpha)
	{
		SetAlpha(InnerStars, index, alpha);
		SetAlpha(OuterStars, index, alpha);
	}

	public void SetInnerStarColor(int index, Color color)
	{
		InnerStars[index].color = color;
	}

	public void SetOuterStarColor(int index, Color color)
	{
		OuterStars[index].color = color;
	}

	public void Update()
	{
		for (int i = 0; i < InnerStars.Length; ++i)
		{
			InnerStars[i].gameObject.SetActive(i < Stars);
			OuterStars[i].gameObject.SetActive(i < Stars);
			InnerStars[i].fillAmount = Mathf.Clamp01(FilledStars - i);
		}

		for (int i = 0; Highlights != null && i < Highlights.Length; ++i)
		{
			Highlights[i].SetActive(i == HighlightedStar);
		}
	}

	private static void SetAlpha(Image[] images, int index, float alpha)
	{
		Color color = images[index].color;
		color.a = alpha;
		images[index].color = color;
	}
}
