/*
 * Builds an alliance defense team by parsing each element of a server list into a ServerMonster
 * and keeping those that parse, in list order.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	public class ServerAllianceDefenseTeam
	{
		private List<ServerMonster> m_monsters = new List<ServerMonster>();

		public List<ServerMonster> Monsters
		{
			get { return m_monsters; }
			private set { m_monsters = value; }
		}

		public static ServerAllianceDefenseTeam CreateFromDataTree(List<object>dataList)
		{
			var monsters = new List<ServerMonster>();
			// dataList must not be null, because a foreach over null throws
			// NullReferenceException.
			foreach (var i in dataList)
			{
				// The cast is to the concrete Dictionary type, so an element of any other
				// dictionary type becomes null here.
				var monData = i as Dictionary<string, object>;
				ServerMonster mon = ServerMonster.CreateFromDataTree(monData);
				if (mon!=null)
				{
					monsters.Add (mon);		
				}
			}

			return new ServerAllianceDefenseTeam {
				Monsters = monsters
			};
		}
	}
}
