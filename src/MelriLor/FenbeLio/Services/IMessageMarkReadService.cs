/*
 * Marks a message read, returning an async bool operation with an optional completion callback.
 */
using System;

namespace MelriLor.FenbeLio.Services
{
	public interface IMessageMarkReadService
	{
		AsyncFenbeLioOperation<bool> MarkMessageRead(Message m, Action<bool, int, Message.MessageRecipientType> messageMarkedRead = null);
	}
}
