using System.Collections;

using UnityEngine;
using UnityEngine.UI;

/*
	Since we cannot fill an arc with sliced sprites, this class is instead 
	going to use a masked panel against a Sliced Field with a clockwise fill type.
	This gives the illusion that the sprite is filled as it fills the whole arc 
	but is in fact a rectangle with a mask that is filled
*/

public class DotDamageSlider : MonoBehaviour
{

	[SerializeField]
	[Header("UI")]
	private Slider m_slider;

	[SerializeField]
	private Text m_sliderDamageValueText;

	[SerializeField]
	private Text m_sliderDamageText;

	[SerializeField]
	private Text m_dotCountText;

	private float m_sliderValue;
	private float m_time;
	private float m_target;
	private float m_lerpTime = 1.5f;

	public void HideDotSlider()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the preview at the gem's position, keeping this object's own z so draw order is
	/// unchanged. Fewer than one connection hides it.
	/// </summary>
	public void UpdateDotSlider(Gem atGem, float gemCount, int totalConnections)
	{
		if (totalConnections < 1)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);
		gameObject.transform.position = new Vector3(atGem.transform.position.x, atGem.transform.position.y, gameObject.transform.position.z);

		Monster enemy = SceneSingleton<Battle>.Instance.OpponentMonster;
		Monster myMonster = SceneSingleton<Battle>.Instance.PlayerMonster;

		// Damage scales linearly with gem count, e.g. 4 gems, multiplier 2 and 10 damage give 80.
		float potentialDamage = gemCount * myMonster.Element.Multiplier(enemy.Element)  * myMonster.Stats.CalculatedDamage;

		// The damage is divided by max health truncated to int, so the slider receives a fraction
		// of a health bar.
		SetDotSliderValue(potentialDamage / (int)enemy.Health.MaxHealth);

		m_dotCountText.text = string.Format("{0}", totalConnections);
		m_dotCountText.gameObject.SetActive(true);
	}

	public void SetDotSliderValue(float value)
	{
		// The fraction is tripled before filling, so a third of max health fills the slider to 1.
		m_target = value * 3;

		// Stopping by name first restarts the fill from zero rather than running two fills at
		// once.
		StopCoroutine("LerpCircle");
		StartCoroutine("LerpCircle");
	}

	public void SetText(Gem gem)
	{
		if (m_sliderDamageValueText)
		{
			float modifier = 1;

			modifier *= SceneSingleton<Battle>.Instance.PlayerMonster.Element.Multiplier(SceneSingleton<Battle>.Instance.OpponentMonster.Element);
			// A gem matching the player's element doubles the shown multiplier, on top of the
			// element matchup.
			modifier *= SceneSingleton<Battle>.Instance.PlayerMonster.Element.Equals(gem.Element) ? 2 : 1;

			m_sliderDamageValueText.gameObject.SetActive(true);
			m_sliderDamageValueText.text = "x" + modifier;
		}

		if (m_sliderDamageText)
		{
			m_sliderDamageText.gameObject.SetActive(true);
			m_sliderDamageText.color = gem.Element.GlowColour;
		}
	}

	private IEnumerator LerpCircle()
	{
		m_time = 0;
		float timeTotal = m_lerpTime;

		// The loop ends before t reaches 1, so the slider can stop just short of the target.
		while (m_time < timeTotal)
		{
			float value = Mathf.Lerp(0, m_target, m_time / timeTotal);

			m_slider.value = value;
			m_time += Time.deltaTime;

			yield return null;
		}
	}
}
