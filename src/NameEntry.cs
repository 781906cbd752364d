using System.Collections;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

/// <summary>
/// The master's name, entered once during the tutorial and changeable later: kept on the current
/// user and in the private user state, which is synchronised with the backend.
/// </summary>
public static class NameEntry
{
	private const string c_aliasKey = "alias";

	public static bool HasAliasBeenEntered()
	{
		var state = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
		return !string.IsNullOrEmpty(state.GetUserStateData(c_aliasKey) as string);
	}

	/// <summary>
	/// Gives the signed-in user the alias entered before, which the private user state keeps across restarts.
	/// </summary>
	public static void ApplyAlias(User user)
	{
		var state = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
		string alias = state.GetUserStateData(c_aliasKey) as string;
		if (!string.IsNullOrEmpty(alias))
		{
			user.Name = alias;
		}
	}

	public static IEnumerator UpdateAlias(string name)
	{
		var user = CoreObjectManager.ServiceManager.GetService<UserService>().CurrentUser;
		if (user != null)
		{
			user.Name = name;
		}

		var state = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
		state.SetUserStateData(c_aliasKey, name);
		state.StoreLocalDataLocally();
		yield return state.Synchronise(null, false).Wait();
	}
}
