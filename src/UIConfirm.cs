/*
 * Generic yes/no popup. Show stores two callbacks and a payload, then opens the popup. UIClick
 * runs the callback that matches the answer with that payload, skipping a null one.
 */
using System;
using UnityEngine;

public class UIConfirm<T> : MonoBehaviour
{
	Action<T> m_yes;
	Action<T> m_no;
	T m_data;

	public virtual void Show(Action<T> yes, Action<T> no, T data)
	{
		m_yes  = yes;
		m_no   = no;
		m_data = data;

		gameObject.SetActive(true);
	}

	public void UIClick(bool value)
	{
		if (value)
		{
			if (m_yes != null)
			{
				m_yes(m_data);	
			}
		}
		else
		{
			if (m_no != null)
			{
				m_no (m_data);	
			}
		}
		// The popup closes after either answer, even when no callback was given.
		gameObject.SetActive(false);
	}
}
