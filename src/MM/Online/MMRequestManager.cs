/*
 * Builds, signs and tracks HTTP requests to the game server. SendRequest routes to Get or Post,
 * which turn a request's arguments into a query string or JSON body and hash that text into the
 * mm-sig header; Send adds session headers, calls Begin and queues a WebCall. UpdateRequests must
 * be called regularly: it completes finished calls, turns HTTP failures and nonzero reply codes
 * into error statuses, aborts calls running past RequestTimeout, and passes every error status to
 * the error handler.
 */
namespace MM.Online
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Security.Cryptography;
    using System.Text;
    using MelriLor.FenbeLio;

    /// <summary>
    /// Sends game-server requests as HTTP + JSON to the connection config's server, signs each with the
    /// POST or GET key, and completes them from UpdateRequests as their replies arrive.
    /// </summary>
    public class MMRequestManager
    {
        public const string c_serverUrlSetting = "MM_SERVER_URL";

        /// <summary>
        /// Pairs a queued request with the web call carrying it, so a finished call can complete
        /// its request.
        /// </summary>
        private struct Pending
        {
            public Request Request;
            public WebCall Call;
        }

        private string m_serverURL;
        private HashAlgorithm m_postHasher;
        private HashAlgorithm m_getHasher;
        private IRequestErrorHandler m_errorHandler;
        private List<Pending> m_pending = new List<Pending>();
        private Dictionary<string, string> m_headers = new Dictionary<string, string>();

        /// <summary>
        /// The setting MM_SERVER_URL, when set, takes the place of the config's ServerURL.
        /// </summary>
        public MMRequestManager(MMConnectionConfig config, HashAlgorithm postHasher, HashAlgorithm getHasher, IRequestErrorHandler errorHandler)
        {
            // Trailing slashes are trimmed because Send appends the path or query straight after
            // this base.
            this.m_serverURL = ConnectionConfig.SettingOr(c_serverUrlSetting, config.ServerURL ?? string.Empty).TrimEnd('/');
            this.m_postHasher = postHasher;
            this.m_getHasher = getHasher;
            this.m_errorHandler = errorHandler;
            // Default timeout of 40 seconds, compared against each call's SecondsRunning in
            // UpdateRequests.
            this.RequestTimeout = 40f;
        }

        public UnityEngine.NetworkLogLevel LogLevel { get; set; }

        public float RequestTimeout { get; set; }

        public string ServerURL { get { return this.m_serverURL; } }

        public void SetHeader(string key, string value)
        {
            this.m_headers[key] = value;
        }

        public void SetLanguageAcceptHeader(string content)
        {
            this.m_headers["Accept-Language"] = content;
        }

        /// <summary>
        /// Sends the request the way its own type says.
        /// </summary>
        public void SendRequest(Request request)
        {
            if (request.RequestType == Request.Type.GET)
            {
                this.Get(request);
            }
            else
            {
                this.Post(request);
            }
        }

        /// <summary>
        /// The arguments go in the query string; the signature is of the path and query.
        /// </summary>
        public void Get(Request request)
        {
            StringBuilder query = new StringBuilder(request.URL);
            // Uses & when the request URL already has a query, else ?; for URL /a with arguments x
            // and y this builds /a?x=<json>&y=<json>, each key and JSON-encoded value URL-escaped.
            char separator = request.URL.Contains("?") ? '&' : '?';
            foreach (KeyValuePair<string, object> argument in request.RequestData)
            {
                query.Append(separator).Append(Uri.EscapeDataString(argument.Key)).Append('=').Append(Uri.EscapeDataString(WebCall.ToJson(argument.Value)));
                separator = '&';
            }

            string pathAndQuery = query.ToString();
            // The GET signature covers the whole path and query, so any change to argument order
            // or escaping changes it.
            this.Send(request, HttpMethod.Get, pathAndQuery, null, this.Sign(this.m_getHasher, pathAndQuery));
        }

        /// <summary>
        /// The arguments go in a JSON body; the signature is of the body.
        /// </summary>
        public void Post(Request request)
        {
            string body = WebCall.ToJson(request.RequestData);
            // Only the body is signed for POST; the path is not part of the signature.
            this.Send(request, HttpMethod.Post, request.URL, body, this.Sign(this.m_postHasher, body));
        }

        public void UpdateRequests()
        {
            // i-- after RemoveAt keeps the index on the element that shifted into the removed
            // slot.
            for (int i = 0; i < this.m_pending.Count; ++i)
            {
                Pending pending = this.m_pending[i];
                if (pending.Call.IsDone)
                {
                    this.m_pending.RemoveAt(i--);
                    this.Finish(pending.Request, pending.Call);
                }
                else if (pending.Call.SecondsRunning > this.RequestTimeout)
                {
                    // Timed-out calls are aborted and completed with Error.TimeOut, which also
                    // reaches the error handler.
                    pending.Call.Abort();
                    this.m_pending.RemoveAt(i--);
                    this.Complete(pending.Request, new RequestStatus(Error.TimeOut, "Request timed out"), null);
                }
            }
        }

        private void Send(Request request, HttpMethod method, string pathAndQuery, string body, string signature)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>(this.m_headers);
            // Per-request headers go into the copy, so the shared header set never holds a
            // signature or session.
            headers["mm-sig"] = signature;
            if (request.RequiresSession && request.User != null)
            {
                headers["mm-user"] = request.User.FenbeLioID.ToString();
                // Session headers are added only when the request needs a session and has a user;
                // a null session token is sent as empty.
                headers["mm-session"] = request.User.SessionToken ?? string.Empty;
            }

            if (this.LogLevel == UnityEngine.NetworkLogLevel.Full)
            {
                UnityEngine.Debug.Log(string.Format("[MM] {0} {1} {2}", method, pathAndQuery, body));
            }

            request.Begin();
            this.m_pending.Add(new Pending() { Request = request, Call = new WebCall(method, this.m_serverURL + pathAndQuery, body, headers) });
        }

        private string Sign(HashAlgorithm hasher, string text)
        {
            byte[] hash = hasher.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
            // Hex-encodes the hash in lowercase without dashes: bytes 0xAB 0x01 become ab01. Null
            // text is hashed as empty.
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
        }

        private void Finish(Request request, WebCall call)
        {
            IDictionary<string, object> reply = WebCall.ParseJson(call.Text) as IDictionary<string, object>;
            RequestStatus status;
            long code;
            // Transport errors come first; then an HTTP status of 400 or more, or a reply with a
            // nonzero numeric code, counts as a server error. Example: status 200 with code 0
            // succeeds, status 200 with code 5 fails.
            if (call.Error != null)
            {
                status = new RequestStatus(Error.HTTPUnhandled, call.Error);
            }
            else if (call.StatusCode >= 400 || (reply != null && reply.TryGetTypedValue("code", out code) && code != 0))
            {
                // A reply that is not a JSON object keeps its raw text as the message; the HTTP
                // status code is then passed in as a status-line string.
                status = reply != null ? new RequestStatus(reply) : new RequestStatus(Error.HTTPUnhandled, call.Text);
                status.SetStatusFromHeader("HTTP/1.1 " + call.StatusCode);
            }
            else
            {
                status = new RequestStatus(Error.None, null);
                status.HttpStatusCode = call.StatusCode;
            }

            if (this.LogLevel != UnityEngine.NetworkLogLevel.Off)
            {
                UnityEngine.Debug.Log(string.Format("[MM] {0} -> {1}", request.URL, status));
            }

            this.Complete(request, status, reply);
        }

        private void Complete(Request request, RequestStatus status, IDictionary<string, object> reply)
        {
            request.Complete(status, reply);
            // Only failed statuses reach the error handler, and only after the request has been
            // completed.
            if (status.MMServerError != Error.None && this.m_errorHandler != null)
            {
                this.m_errorHandler.HandleErrors(request);
            }
        }
    }
}
