/*
 * Static factory methods that build login request objects, passing the optional player state and
 * dispatch condition through unchanged.
 */
using System;

namespace MM.Online
{
	public static class MonsterMasterUser
	{
		public static LoginMMServer Login(PlayerState playerState = null, Func<bool> dispatchCondition = null)
		{
			return new LoginMMServer(playerState, dispatchCondition);
		}

		public static FenbeLioLogin FenbeLioLogin()
		{
			return new FenbeLioLogin();
		}
	}
}
