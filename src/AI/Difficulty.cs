/*
 * AI difficulty levels; COUNT equals nine, and normal aliases ai_league_1.
 */
namespace AI
{
	public enum Difficulty
	{
		NULL,
		easy,
		medium,
		hard,
		insane,
		godlike,
		ai_league_1,
		ai_league_2,
		ai_league_3,
		ai_league_4,
		COUNT,
		normal = ai_league_1
	}
}
