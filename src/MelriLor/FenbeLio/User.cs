using System.Collections.Generic;

namespace MelriLor.FenbeLio
{
	public class UserAuthService
	{
		public string Type;
		public string ID;
		public string Token;
	}

	/// <summary>
	/// A backend account: its id, the session the backend gave it and the ways it signs in.
	/// </summary>
	public class User
	{
		public User(string authType, string authId, string authToken)
		{
			this.AllAuthServices = new List<UserAuthService>();
			this.PrimaryAuthService = new UserAuthService() { Type = authType, ID = authId, Token = authToken };
			this.AllAuthServices.Add(this.PrimaryAuthService);
		}

		public long FenbeLioID { get; set; }
		public string Name { get; set; }
		public string SessionToken { get; set; }
		public bool IsAuthenticated { get { return this.SessionToken != null; } }
		public bool IsAnonymous { get { return this.PrimaryAuthService.Type == AuthType.Guid; } }
		public UserAuthService PrimaryAuthService { get; set; }
		public List<UserAuthService> AllAuthServices { get; private set; }
	}
}
