/*
 * Monster class roles; None shares NULL's value of zero.
 */
namespace AI
{
	public enum Class
	{
		NULL,
		WARRIOR,
		TANK,
		SELFHEALER,
		SUPPORTHEALER,
		SPECIALIST,
		GLASSCANNON,
		STEALTH,
		CROWDCONTROLLER,
		None = NULL
	}
}
