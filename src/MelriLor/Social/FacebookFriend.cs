namespace MelriLor.Social
{
	/// <summary>
	/// A Facebook friend of the signed-in player, by their Facebook id.
	/// </summary>
	public class FacebookFriend
	{
		public string ID;
	}
}
