/*
 * Online service that fetches the client configuration as a dictionary. Start must run first,
 * because it caches the user service and hands the base class its request manager. GetServerConfig
 * sends a GET that needs no session. It always completes its operation, passing the response's "r"
 * entry on success and an empty dictionary on failure.
 */
using MM.Online;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using System.Collections.Generic;
using UnityEngine;


namespace MM.Online
{
    public class ConfigService : MMService
    {

        private UserService m_userService;

        public ConfigService()
        {
        }

        public override void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);

            m_userService = CoreObjectManager.ServiceManager.GetService<UserService>();
        }

        public MM.Online.AsyncMMOperation<Dictionary<string, object>> GetServerConfig()
        {
            var request = new Request("/mm/clientconfig");
            // Marked as not needing a session.
            request.RequiresSession = false;
            var operation = new MM.Online.AsyncMMOperation<Dictionary<string, object>>(request);

            request.SetCompleteCallback((r) =>
            {
                // This empty dictionary is what a failed request completes with.
                var data = new Dictionary<string, object>();

                if (r.IsSuccessful)
                {
                    // The out parameter overwrites data, so on success the result is whatever
                    // TryGetTypedValue writes there.
                    r.ResponseData.TryGetTypedValue("r", out data);
                }

                operation.Complete(data);
            });

            m_requestManager.Get(request);

            return operation;
        }
    }
}
