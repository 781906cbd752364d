namespace MelriLor.Social
{
	/// <summary>
	/// A Facebook friend who also plays: ID is the Facebook user id.
	/// </summary>
	public class FacebookFriend
	{
		public string ID;
		public string Name;
	}
}
