/*
 * Sets this object's local scale from the first rule that matches the current aspect ratio, and
 * uses DefaultScale when no rule matches or Rules is null.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class AspectRatioScaling : AspectRatioDependentProperty
{
	[Serializable]
	public class ScalingRule : Rule
	{
		public Vector3 Scale;
	}

	public ScalingRule[] Rules;
	public Vector3 DefaultScale = Vector3.one;

	protected override void SetProperty()
	{
		if (Rules != null)
		{
			// Rules are checked in array order, so the earliest match wins even if later rules
			// also match.
			for (int i = 0; i < Rules.Length; ++i)
			{
				if (Rules[i].IsCurrentAspectRatio)
				{
					gameObject.transform.localScale = Rules[i].Scale;
					return;
				}
			}
		}

		gameObject.transform.localScale = DefaultScale;
	}
}
