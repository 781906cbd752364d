/// <summary>
/// Internal component that receives a PlayerState through Initialise and also offers Reset.
/// </summary>
internal interface IPlayerStateComponent
{
	void Initialise(PlayerState state);

	void Reset();
}
