/*
 * Three element kinds, with NULL at zero as the default.
 */
namespace AI
{
	public enum Element
	{
		NULL,
		Good,
		Bad,
		Neutral
	}
}
