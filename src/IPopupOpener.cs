/// <summary>
/// Opens a popup with no argument and returns a bool outcome.
/// </summary>
public interface IPopupOpener
{
	bool Open();
}
