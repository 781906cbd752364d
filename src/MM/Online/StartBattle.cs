/*
 * Value type that carries one long State value when a battle starts.
 */
namespace MM.Online
{
	public struct StartBattle
	{
		public long State;
	}
}
