/*
 * Builds a Text component's content in a reusable StringBuilder through chainable methods that
 * clear, format or append. The content is pushed to the Text only when Invalidate is called.
 */
using MelriLor.Core;
using System.Text;
using System;
using UnityEngine;
using UnityEngine.UI;

public class TextModifyComponent : MonoBehaviour
{
	[SerializeField]
	private Text m_text;
	[SerializeField]
	private Int32 m_minCapacity;
	[SerializeField]
	private Int32 m_maxCapacity;

	StringBuilder m_sb;
	String m_textFormat;

	public StringBuilder StringBuilder { get { return m_sb; } }

	private void Awake()
	{
		Initialise();
	}

	/// <summary>
	/// Can be called before Awake; the null check turns later calls into no-ops. The StringBuilder
	/// constructor throws if the minimum capacity is negative, the maximum is below one, or the
	/// minimum exceeds the maximum.
	/// </summary>
	public void Initialise()
	{
		if (m_sb == null)
		{
			m_sb = new StringBuilder(m_minCapacity, m_maxCapacity);
			m_textFormat = m_sb.GarbageFreeString();
			m_text.text = m_textFormat;
		}
	}

	public TextModifyComponent ClearText()
	{
		m_sb.Length = 0;
		return this;
	}

	public TextModifyComponent AppendSpanLongReadable(TimeSpan span)
	{
		span.ToReadableString(ref m_sb, false);
		return this;
	}

	public TextModifyComponent SetTimeSpanLongReadable(TimeSpan span)
	{
		m_sb.Length = 0;
		span.ToReadableString(ref m_sb, false);
		return this;
	}

	public TextModifyComponent SetText(string format, params System.Object[] args)
	{
		m_sb.Length = 0;
		m_sb.AppendFormat(format, args);
		return this;
	}

	public TextModifyComponent CenterText()
	{
		m_sb.CenterWhiteSpace();
		return this;
	}

	public TextModifyComponent Append(string text)
	{
		m_sb.Append(text);
		return this;
	}

	public TextModifyComponent AppendFormat(string format, params System.Object[] args)
	{
		m_sb.AppendFormat(format, args);
		return this;
	}

	/// <summary>
	/// Changes made through the other methods stay invisible until this call rewrites the text and
	/// forces the Text and its cached text generator to rebuild.
	/// </summary>
	public void Invalidate()
	{
		m_sb.ClearEndOfString();
		m_text.SetText(m_sb.ToString());
		m_text.SetAllDirty();
		m_text.cachedTextGenerator.Invalidate();
	}
}
