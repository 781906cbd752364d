/*
 * Logs in, asks the player service to refresh the player's monsters, and then copies the player's
 * monster list into MonsterList.
 */
using System.Collections;
using System.Collections.Generic;

namespace MM.Online
{
    public class RequestMonsterList : ServiceRequest
    {
        private List<ServerMonster> m_monsterList = new List<ServerMonster>();

        public List<ServerMonster> MonsterList
        {
            get { return m_monsterList; }
        }

        public RequestMonsterList()
        {

        }

        protected override IEnumerator ProcessRequest()
        {

            LoginMMServer loginRequest = MonsterMasterUser.Login();
            yield return loginRequest;

            if (loginRequest.Player == null)
            {
                yield break;
            }

            PlayerService ps = OnlineServiceManager.Instance.GetService<PlayerService>();
            AsyncMMOperation<bool> request = ps.RequestPlayerMonsters();
            yield return request.Wait();

            // Success is judged by the operation's bool Data, not by its IsSuccessful.
            if (request.Data)
            {
                // A new list is made, so later changes to Player.Monsters do not alter this one.
                // MonsterList is an empty list until then.
                m_monsterList = new List<ServerMonster>(ps.Player.Monsters);
                IsSuccessful = true;
            }
        }

    }

}
