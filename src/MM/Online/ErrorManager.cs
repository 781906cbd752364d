using MelriLor.FenbeLio;

namespace MM.Online
{
	public delegate void HandleRequestError(Request r);

	public interface IRequestErrorHandler
	{
		void HandleErrors(Request request);
		/// <summary>
		/// Error resolves to MM.Online.Error, because the enclosing namespace takes precedence over
		/// the MelriLor.FenbeLio import.
		/// </summary>
		void AddErrorHandler(Error errorCode, HandleRequestError handler);
		void AddErrorHandler(int httpStatusCode, HandleRequestError handler);
		void RemoveErrorHandler(Error errorCode, HandleRequestError handler);
		void RemoveErrorHandler(int httpStatusCode, HandleRequestError handler);
	}

	public enum RaidBattlePhase
	{
		Start,
		PickTeam,
		PickOpponent,
		Spectate,
		Ended
	}
}
