using UnityEngine;

/// <summary>
/// The achievements asset that the game manifest loads.
/// </summary>
public class AchievementsDatabase : ScriptableObject
{
}
