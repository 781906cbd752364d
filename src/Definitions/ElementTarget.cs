/*
 * Element choices; None is zero, the default, and All is last.
 */
namespace Definitions
{
	public enum ElementTarget
	{
		None,
		Fire,
		Water,
		Earth,
		Light,
		Dark,
		All,
	}
}
