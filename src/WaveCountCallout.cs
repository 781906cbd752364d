/*
 * Shows the wave banner over a darkened overlay, waits until this object is deactivated elsewhere,
 * then lifts the darkening.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

public class WaveCountCallout : MonoBehaviour
{
	[SerializeField] private Text m_text;
	[SerializeField] private OverlayDarkenator m_darkenator;
	[SerializeField] private Color m_darkenatorColor;

	public IEnumerator Show()
	{
		BattleContext battleContext = SceneSingleton<Battle>.Instance.BattleContext;

		// A single-wave battle gets its own text; earlier waves show the wave number and total,
		// e.g. 2 and 3; the last wave shows the boss text when the final wave attacks first,
		// otherwise the final-wave text.
		if (battleContext.TotalWaves == 1)
		{
			m_text.text = Singleton<Localization>.Instance.Translate("WAVE_COUNT_ONLY_ONE");
		}
		else if (battleContext.WaveNumber < battleContext.TotalWaves)
		{
			m_text.text = Singleton<Localization>.Instance.TranslateWithParameter("WAVE_COUNT_CALLOUT", battleContext.WaveNumber, battleContext.TotalWaves);
		}
		else
		{
			if (battleContext.BattleState.FinalWaveAttackFirst)
			{
				m_text.text = Singleton<Localization>.Instance.Translate("WAVE_COUNT_BOSS_WAVE");
			}
			else
			{
				m_text.text = Singleton<Localization>.Instance.Translate("WAVE_COUNT_FINAL_WAVE");
			}
		}

		gameObject.SetActive(true);
		m_darkenator.Show(0.5f, m_darkenatorColor);
		// The coroutine only ends once something else deactivates this object.
		yield return new WaitWhile(() => gameObject.activeSelf);
		m_darkenator.Hide(0.5f);
	}
}
