/*
 * Server response holding event messages grouped as user, alliance and app events, each list
 * starting empty.
 */
using System.Collections.Generic;

namespace MM.Online
{
    public class UserEventMessages : ServerResponse
    {
        public List<EventMessage> UserEvents = new List<EventMessage>();
        public List<EventMessage> AllianceEvents = new List<EventMessage>();
        public List<EventMessage> AppEvents = new List<EventMessage>();
    }
}
