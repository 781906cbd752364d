/*
 * Helper kinds; None is zero and therefore the default value.
 */
namespace Definitions
{
	public enum HelperType
	{
		None,
		Mercenary,
		Friend,
		Alliance,
	}
}
