/*
 * Wraps ConfigService.GetServerConfig in a yieldable request. ConfigRequest.GetConfig creates one.
 * ProcessRequest waits until the service is registered, runs the fetch, copies Status, and exposes
 * the dictionary as Config when the fetch succeeds.
 */
using MM.Online;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace MM.Online.Requests
{
    public static class ConfigRequest
    {
        public static GetConfigRequest GetConfig()
        {
            return new GetConfigRequest();
        }
    }

    public class GetConfigRequest : ServiceRequest
    {
        public GetConfigRequest()
        {

        }

        public Dictionary<string, object> Config { get; set; }

        protected override IEnumerator ProcessRequest()
        {
            ConfigService service = OnlineServiceManager.Instance.GetService<ConfigService>();
            if (service == null)
            {
                // The coroutine waits here until ConfigService exists. If it never registers, the
                // wait never ends.
                yield return new WaitUntil(() =>
                {
                    return OnlineServiceManager.Instance.GetService<ConfigService>() != null;
                });

                service = OnlineServiceManager.Instance.GetService<ConfigService>();
            }

            var request = service.GetServerConfig();
            yield return request.Wait();

            Status = request.Request.Status;

            // Config stays null when the request fails or returns a null dictionary.
            if (request.IsSuccessful && request.Data != null)
            {
                IsSuccessful = true;
                Config = request.Data;
            }
        }
    }
}
