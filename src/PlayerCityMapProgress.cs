using MM.Online.Models;

/// <summary>
/// How far the player got in one city of one difficulty.
/// </summary>
public class PlayerCityMapProgress
{
	public MapDifficulty Difficulty;
	public int City;
	public string Identifier;
	public int Stars;
	public bool Completed;
	public bool LastNodePlayed;

	public static PlayerCityMapProgress FabricateCompleted( MapDifficulty difficulty, int city, string identifier, int totalStars )
	{
		return new PlayerCityMapProgress
		{
			Difficulty = difficulty,
			City = city,
			Identifier = identifier,
			Stars = totalStars,
			Completed = true,
			LastNodePlayed = true
		};
	}
}
