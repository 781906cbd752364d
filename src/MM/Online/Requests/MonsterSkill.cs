/*
 * Sends a monster's skill preference to the player service while a blocking screen covers the UI.
 * The static factory builds the request from a monster definition and an integer preference.
 */
using MelriLor.FenbeLio;
using MM.Online.Models;

namespace MM.Online.Requests
{
	public static class MonsterSkill
	{
		public static SetMonsterSkill ApplySkillPreference(Definitions.MonsterDefinition definition, int preference)
		{
			return new SetMonsterSkill(definition, preference);
		}
	}

	public class SetMonsterSkill : ServiceRequest
	{
		private Definitions.MonsterDefinition m_definition;
		private int m_preference;

		public SetMonsterSkill(Definitions.MonsterDefinition definition, int preference) : base()
		{
			m_definition = definition;
			m_preference = preference;
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			RequestBlockerScreen.Instance.Show();

			var playerRequest = MonsterMasterUser.Login(null, null);
			yield return playerRequest;

			if (playerRequest.Player == null)
			{
				// The blocker is hidden on both exit paths of this method: after a failed login
				// and after the service call.
				RequestBlockerScreen.Instance.Hide();
				yield break;
			}

			PlayerService playerService = OnlineServiceManager.Instance.GetService<PlayerService>();

			AsyncMMOperation<ServerResponse> request = playerService.ApplyMonsterSkillPreference(m_definition.Identifier, m_preference);

			yield return request.Wait();

			Status = request.Request.Status;
			// Success is judged by a non-null response payload rather than by
			// request.IsSuccessful.
			if (request.Data != null)
			{
				IsSuccessful = true;
			}

			RequestBlockerScreen.Instance.Hide();
		}
	}
}
