/// <summary>
/// Chat message with an integer Index that callers can read and write.
/// </summary>
public interface IChatMessage
{
	int Index { get; set; }
}
