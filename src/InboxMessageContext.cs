using UnityEngine;

/// <summary>
/// View/show argument for inbox message popup
/// </summary>
public class InboxMessageContext
{
    /// <summary>
    /// Argument constructor
    /// </summary>
    public InboxMessageContext(GameMessage message)
    {
        // Holds the message without copying it. The popup writes read, deleted and claimed flags
        // back through this reference.
        Message = message;
    }

    /// <summary>
    /// The message to populate
    /// </summary>
    public GameMessage Message { get; private set; }
}
