global using Achievements = MM.Achievements.Achievements;

using MelriLor.Core;

namespace MM.Achievements
{
	/// <summary>
	/// The game's achievement milestones. Platform sign-in never succeeds in this build, so nothing is
	/// reported and the milestones are dropped.
	/// </summary>
	public class Achievements : Singleton<Achievements>
	{
		public void Init()
		{
		}

		public static void NodeFinished(MapNode node)
		{
		}

		public static void MonsterSummonedFree()
		{
		}

		public static void MonsterSummonedPaid()
		{
		}

		public static void DailyEventCompleted()
		{
		}

		public static void WeeklyEventCompleted()
		{
		}

		public static void JoinedAlliance()
		{
		}

		public static void BecomeElderOrLeader()
		{
		}

		public static void ParticipateInARaid()
		{
		}
	}
}
