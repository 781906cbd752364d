using System;

namespace AI
{
	public static class EnumConverter
	{
		/// <summary>
		/// The AI class of a monster subtype name (WARRIOR, TANK, ...), case ignored; NULL for an
		/// unknown name.
		/// </summary>
		public static Class GetClass(string subtype)
		{
			Class result;
			return Enum.TryParse(subtype, true, out result) ? result : Class.NULL;
		}
	}
}
