using System;

/// <summary>
/// An int kept in a wrapper of its own; it converts to and from int, and an unset one reads as 0.
/// </summary>
[Serializable]
public class ObfuscatedInt
{
	private int m_value;

	public ObfuscatedInt(int value)
	{
		m_value = value;
	}

	public static implicit operator ObfuscatedInt(int value)
	{
		return new ObfuscatedInt(value);
	}

	public static implicit operator int(ObfuscatedInt value)
	{
		return value == null ? 0 : value.m_value;
	}

	public override string ToString()
	{
		return m_value.ToString();
	}
}
