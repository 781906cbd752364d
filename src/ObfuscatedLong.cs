using System;

/// <summary>
/// A long kept in a wrapper of its own; it converts to and from long, and an unset one reads as 0.
/// </summary>
[Serializable]
public class ObfuscatedLong
{
	private long m_value;

	public ObfuscatedLong(long value)
	{
		m_value = value;
	}

	public static implicit operator ObfuscatedLong(long value)
	{
		return new ObfuscatedLong(value);
	}

	public static implicit operator long(ObfuscatedLong value)
	{
		return value == null ? 0 : value.m_value;
	}

	public override string ToString()
	{
		return m_value.ToString();
	}
}
