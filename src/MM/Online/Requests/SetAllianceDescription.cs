/*
 * Coroutine request that logs the player in and then sends a new alliance description through
 * AllianceService. Status and IsSuccessful report the outcome.
 */
using System.Collections;
using System.Collections.Generic;

namespace MM.Online.Requests
{
  /// <summary>
  /// Sets the description for a users alliance
  /// </summary>
  public class SetAllianceDescription : ServiceRequest
  {
    private string m_description;

    public SetAllianceDescription( string description ) {
      m_description = description;
    }

    protected override IEnumerator ProcessRequest() {
      LoginMMServer playerRequest = MonsterMasterUser.Login( null );
      yield return playerRequest;

      // Without a logged-in player the request ends early, leaving IsSuccessful unset.
      if( playerRequest.Player == null ) {
        yield break;
      }

      AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();
      AsyncMMOperation<ServerResponse> request = allianceService.SetAllianceDescription( m_description );
      yield return request.Wait();

      // Status is copied whether or not the call succeeded.
      Status = request.Request.Status;

      if( request.IsSuccessful ) {
        IsSuccessful = true;
      }
    }
  }
}
