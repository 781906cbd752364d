/*
 * Sends each failed request to the callbacks that asked for its kind of error. Handlers are kept
 * in three registries: by game server Error code, by exact HTTP status, and by inclusive HTTP
 * status ranges. HandleErrors checks all three in that order, so one request can reach several
 * handlers. Public registration goes through the explicit interface methods. On Start it also
 * registers logging callbacks on the sibling FenbeLioManager for backend errors such as expired
 * sessions, bans and failed logins.
 */
namespace MM.Online
{
    using System.Collections.Generic;
    using UnityEngine;
    using MelriLor.Core;
    using MelriLor.FenbeLio;

    /// <summary>
    /// Requests may have associated errors, the request error handler
    /// provides a mechanism for systems to only receive the errors they
    /// care about.
    /// </summary>
    [RequireComponent(typeof(FenbeLioManager))]
    public class RequestErrorHandler : MonoBehaviour, IRequestErrorHandler
    {
        /// <summary>
        /// FenbeLio Manager.
        /// </summary>
        private FenbeLioManager m_fenbelioManager;

        /// <summary>
        /// The monster masters error handlers.
        /// </summary>
        private Dictionary<Error, List<HandleRequestError>> m_monsterMastersErrorHandlers = new Dictionary<Error, List<HandleRequestError>>();
        /// <summary>
        /// Keyed by exact HTTP status code; each list runs in the order its handlers were added.
        /// </summary>
        private Dictionary<int, List<HandleRequestError>> m_httpErrorHandlers = new Dictionary<int, List<HandleRequestError>>();

        /// <summary>
        /// Checked linearly on every HandleErrors call; overlapping ranges each fire.
        /// </summary>
        private List<HTTPRangeError> m_httpRangeError = new List<HTTPRangeError>();
        /// <summary>
        /// Both bounds are inclusive: a range with start 500 and end 599 matches 500, 503 and 599.
        /// </summary>
        private struct HTTPRangeError
        {
            public int start;
            public int end;
            public HandleRequestError handler;
        }

        void IRequestErrorHandler.HandleErrors(Request request)
        {
            // A request without a status has no code to match, so no handler runs.
            if (request.Status == null)
            {
                return;
            }

            List<HandleRequestError> handlers;
            // Runs before the HTTP handlers; a request with both a game error and a 503 status
            // triggers both sets.
            if (this.m_monsterMastersErrorHandlers.TryGetValue(request.Status.MMServerError, out handlers) == true)
            {
                for (int i = 0; i < handlers.Count; ++i)
                {
                    handlers[i](request);
                }
            }

            if (this.m_httpErrorHandlers.TryGetValue(request.Status.HttpStatusCode, out handlers) == true)
            {
                for (int i = 0; i < handlers.Count; ++i)
                {
                    handlers[i](request);
                }
            }

            // A code can match an exact handler and a range at once; for example, 503 fires a 503
            // handler and a 500–599 range handler.
            for (int i = 0; i < this.m_httpRangeError.Count; ++i)
            {
                HTTPRangeError httpRangeError = this.m_httpRangeError[i];

                if (httpRangeError.start <= request.Status.HttpStatusCode &&
                    httpRangeError.end >= request.Status.HttpStatusCode)
                {
                    httpRangeError.handler(request);
                }
            }
        }

        void IRequestErrorHandler.AddErrorHandler(Error errorCode, HandleRequestError handler)
        {
            List<HandleRequestError> handlers;
            // The list is created on first registration, and adding the same handler twice makes
            // it run twice.
            if (this.m_monsterMastersErrorHandlers.TryGetValue(errorCode, out handlers) == false)
            {
                handlers = new List<HandleRequestError>();
                this.m_monsterMastersErrorHandlers[errorCode] = handlers;
            }

            handlers.Add(handler);
        }

        void IRequestErrorHandler.AddErrorHandler(int httpStatusCode, HandleRequestError handler)
        {
            List<HandleRequestError> handlers;
            if (this.m_httpErrorHandlers.TryGetValue(httpStatusCode, out handlers) == false)
            {
                handlers = new List<HandleRequestError>();
                this.m_httpErrorHandlers[httpStatusCode] = handlers;
            }

            handlers.Add(handler);
        }

        void IRequestErrorHandler.RemoveErrorHandler(Error errorCode, HandleRequestError handler)
        {
            List<HandleRequestError> handlers;
            if (this.m_monsterMastersErrorHandlers.TryGetValue(errorCode, out handlers) == true)
            {
                // List.Remove drops only the first matching entry, and the list stays in the
                // dictionary even when it becomes empty.
                handlers.Remove(handler);
            }
        }

        void IRequestErrorHandler.RemoveErrorHandler(int httpStatusCode, HandleRequestError handler)
        {
            List<HandleRequestError> handlers;
            if (this.m_httpErrorHandlers.TryGetValue(httpStatusCode, out handlers) == true)
            {
                handlers.Remove(handler);
            }
        }

        private void Awake()
        {
            // RequireComponent makes sure a FenbeLioManager is on the same GameObject for this
            // lookup.
            this.m_fenbelioManager = this.GetComponent<FenbeLioManager>();
        }

        private void Start()
        {
            // Done in Start rather than Awake so that Awake has already cached m_fenbelioManager;
            // registration goes through the interface type.
            MelriLor.FenbeLio.IRequestErrorHandler requestErrorHandler = this.m_fenbelioManager;
            requestErrorHandler.AddErrorHandler(MelriLor.FenbeLio.Error.ServiceUnavailable, this.OnFenbeLioServiceUnavailable);
            requestErrorHandler.AddErrorHandler(MelriLor.FenbeLio.Error.InvalidSession, this.OnInvalidFenbeLioSession);
            requestErrorHandler.AddErrorHandler(MelriLor.FenbeLio.Error.ExpiredSession, this.OnExpiredFenbeLioSession);
            requestErrorHandler.AddErrorHandler(MelriLor.FenbeLio.Error.UserBanned, this.OnFenbeLioUserBanned);
            requestErrorHandler.AddErrorHandler(MelriLor.FenbeLio.Error.LoginFailed, this.OnFenbeLioUserLoginFailed);
            // Bind, create-account and upgrade failures share the login-failed logger, which
            // prints the specific backend error.
            requestErrorHandler.AddErrorHandler(MelriLor.FenbeLio.Error.BindFailed, this.OnFenbeLioUserLoginFailed);
            requestErrorHandler.AddErrorHandler(MelriLor.FenbeLio.Error.CreateAccountFailed, this.OnFenbeLioUserLoginFailed);
            requestErrorHandler.AddErrorHandler(MelriLor.FenbeLio.Error.UpgradeAccountFailed, this.OnFenbeLioUserLoginFailed);
            requestErrorHandler.AddErrorHandler(MelriLor.FenbeLio.Error.InvalidFacebookToken, this.OnInvalidFacebookToken);
        }

        /// <summary>
        /// The interface methods are implemented explicitly, so callers reach them only through
        /// this cast.
        /// </summary>
        public void AddHandler(Error error, HandleRequestError handler)
        {
            (this as IRequestErrorHandler).AddErrorHandler(error, handler);
        }

        public void RemoveHandler(Error error, HandleRequestError handler)
        {
            (this as IRequestErrorHandler).RemoveErrorHandler(error, handler);
        }

        private void OnMonsterMasterSessionFailure(Request request)
        {
            Log.DebugRed("[Server Error] User logged in elsewhere, booting to Menu.");

            WindowFlow.Instance.Reset();
        }

        private void OnFenbeLioServiceUnavailable(MelriLor.FenbeLio.Request request)
        {
            Log.DebugRed("[Server Error] FenbeLio service unavailable.");
        }

        private void OnInvalidFenbeLioSession(MelriLor.FenbeLio.Request request)
        {
            Log.DebugRed("[Server Error] Invalid FenbeLio session.");
        }

        private void OnExpiredFenbeLioSession(MelriLor.FenbeLio.Request request)
        {
            Log.DebugRed("[Server Error] FenbeLio session expired.");
        }

        private void OnFenbeLioUserBanned(MelriLor.FenbeLio.Request request)
        {
            Log.DebugRed("[Server Error] FenbeLio user is banned.");
        }

        private void OnFenbeLioUserLoginFailed(MelriLor.FenbeLio.Request request)
        {
            // Reads request.Status, so it depends on the backend sending a non-null status with
            // these errors.
            Log.DebugRed(string.Format("[Server Error] FenbeLio user login failed, reason {0}.", request.Status.FenbeLioError.ToString()));
        }

        private void OnInvalidFacebookToken(MelriLor.FenbeLio.Request request)
        {
            Log.DebugRed("[Server Error] Invalid facebook token.");
        }

        private void AddHttpRangeErrorHandler(int start, int end, HandleRequestError handler)
        {
            HTTPRangeError errorStruct;
            errorStruct = new HTTPRangeError();
            errorStruct.start = start;
            errorStruct.end = end;
            errorStruct.handler = handler;

            // Appended, so range handlers run in the order they were added.
            this.m_httpRangeError.Add(errorStruct);
        }
    }
}
