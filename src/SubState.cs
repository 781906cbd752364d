/// <summary>
/// A state entered on top of the active states without exiting them, as a popup over a screen.
/// </summary>
public class SubState : State
{
}
