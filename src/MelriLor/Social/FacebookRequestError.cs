using UnityEngine;
using MelriLor.FenbeLio.Services;

namespace MelriLor.Social
{
	public enum FacebookRequestError
    {
        // This status code is returned when the SDK receives an error response to a request from the Graph API server.
        BadRequest = 400,

        /// <summary>
        /// Codes 400 and 403 match HTTP statuses; 1000 and above lie outside that range for
        /// client-side failures.
        /// </summary>
        Forbidden = 403,

        Unknown = 1000,

        // Facebook Login invalidated, or an error occured attempting to check the facebook login.
        LoginInvalidated = 1001
    };
}
