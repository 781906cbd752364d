/// <summary>
/// Map node kinds; Normal is zero, so unset fields read as Normal.
/// </summary>
public enum MapNodeType
{
	Normal,
	Boss,
	Cleanup,
	Completed
}
