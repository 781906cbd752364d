using UnityEngine;
using System;

/// <summary>
/// Sets a property from the screen's aspect ratio when enabled and again whenever the ratio changes.
/// </summary>
public abstract class AspectRatioDependentProperty : MonoBehaviour
{
	/// <summary>
	/// Matches aspect ratios (width / height) from MinAspectRatio up to, not including, MaxAspectRatio.
	/// </summary>
	[Serializable]
	public class Rule
	{
		public float MinAspectRatio;
		public float MaxAspectRatio = float.MaxValue;

		public bool IsCurrentAspectRatio
		{
			get
			{
				float aspectRatio = CurrentAspectRatio;
				return aspectRatio >= MinAspectRatio && aspectRatio < MaxAspectRatio;
			}
		}
	}

	public static float CurrentAspectRatio
	{
		get { return (float)Screen.width / Screen.height; }
	}

	private float m_appliedAspectRatio;

	protected abstract void SetProperty();

	protected virtual void OnEnable()
	{
		m_appliedAspectRatio = CurrentAspectRatio;
		SetProperty();
	}

	protected virtual void Update()
	{
		if (m_appliedAspectRatio != CurrentAspectRatio)
		{
			m_appliedAspectRatio = CurrentAspectRatio;
			SetProperty();
		}
	}
}
