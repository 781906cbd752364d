/*
 * Disables the Animator running the state this behaviour is attached to, when any configured group
 * of parameter conditions holds, checking once per state entry. Conditions form an OR of ANDs:
 * m_orConditions lists groups, and a group matches only when every condition in it passes.
 * OnEnable hashes parameter names so later checks read them by ID. OnStateEnter clears m_processed
 * and, in OnEnter mode, checks at once; otherwise OnStateUpdate checks on the first update, or for
 * OnAnimationEnd once normalized time reaches 1, and m_processed stops further checks.
 */
using UnityEngine;
using System;

/*
	USAGE: 

	Add this class to any animator state and it will be disabled once the state has completed
	this allows for animation based components, where aminations continue to trigger without needing to update code

	Note: This Doesnt Disable the Gameobject, You should still have other animation cleanup code. 
*/

public class AnimatorAutoDisable : StateMachineBehaviour
{

	/// <summary>
	/// Selects how a parameter is read; Boolean becomes 1 or 0, so both kinds compare against the
	/// integer Value.
	/// </summary>
	public enum ParamType
	{
		Boolean,
		Integer,
	}

	public enum Mode
	{
		OnEnter,
		OnAnimationStart,
		OnAnimationEnd
	}

	public enum ConditionType
	{
		LessThan,
		LessThanOrEqual,
		Equal,
		MoreThanOrEqual,
		MoreThan
	}

	[SerializeField]
	private Mode m_mode;

	[SerializeField]
	private AndConditions[] m_orConditions;

	[Serializable]
	public class Condition
	{
		public string ParamString;
		public ParamType ParameterType;
		public ConditionType Rule;
		public int Value;

		/// <summary>
		/// Filled from ParamString in OnEnable and not serialized, so it is valid only after that
		/// runs.
		/// </summary>
		[NonSerialized]
		public int ParamID;
	}

	[Serializable]
	public class AndConditions
	{
		public Condition[] Conditions;
	}

	private bool m_processed;

	private void OnEnable()
	{
		if (m_orConditions == null)
		{
			return;
		}

		foreach (var conditionGroup in m_orConditions)
		{
			foreach (var condition in conditionGroup.Conditions)
			{
				condition.ParamID = Animator.StringToHash(condition.ParamString);
			}
		}
	}

	private bool CheckConditions(Animator animator)
	{
		// Having no groups at all counts as a match, so the animator is disabled.
		if (m_orConditions == null || m_orConditions.Length == 0)
		{
			return true;
		}

		foreach (var conditionGroup in m_orConditions)
		{
			int totalConditions = conditionGroup.Conditions.Length;
			int metConditions = 0;

			foreach (var condition in conditionGroup.Conditions)
			{
				int paramValue = 0;

				if (condition.ParameterType == ParamType.Boolean)
				{
					paramValue = animator.GetBool(condition.ParamID) ? 1 : 0;
				}
				else
				{
					paramValue = animator.GetInteger(condition.ParamID);
				}

				if (condition.Rule == ConditionType.Equal)
				{
					if (paramValue != condition.Value)
						break;
				}
				else if (condition.Rule == ConditionType.LessThan)
				{
					if (paramValue >= condition.Value)
						break;
				}
				else if (condition.Rule == ConditionType.MoreThan)
				{
					if (paramValue <= condition.Value)
						break;
				}
				else if (condition.Rule == ConditionType.LessThanOrEqual)
				{
					if (paramValue > condition.Value)
						break;
				}
				else if (condition.Rule == ConditionType.MoreThanOrEqual)
				{
					if (paramValue < condition.Value)
						break;
				}

				metConditions++;
			}

			// A break on the first failed condition leaves metConditions short of the total; a
			// group with no conditions matches because 0 equals 0.
			if (metConditions == totalConditions)
			{
				return true;
			}
		}

		return false;
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		m_processed = false;

		if (m_mode != Mode.OnEnter)
		{
			return;
		}

		// Sets enabled both ways: when no group matches, the animator is set back to enabled.
		animator.enabled = !CheckConditions(animator);

		m_processed = true;
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_processed || (m_mode == Mode.OnAnimationEnd && stateInfo.normalizedTime < 1.0f))
		{
			return;
		}

		animator.enabled = !CheckConditions(animator);

		m_processed = true;
	}
}
