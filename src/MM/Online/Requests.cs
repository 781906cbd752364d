namespace MM.Online
{
    using MiniJSON;
    using MelriLor.Core;
    using MelriLor.Core.Storage;
    using MelriLor.FenbeLio;
    using System;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Request status.
    /// </summary>
    public class RequestStatus
    {
        /// <summary>
        /// Http status code.
        /// </summary>
        public int HttpStatusCode;
        /// <summary>
        /// Monster Masters Error.
        /// </summary>
        public Error MMServerError;
        /// <summary>
        /// This is set only by the constructor that wraps a backend status. ToString prints
        /// MMServerError under the label FenbeLioError.
        /// </summary>
        public MelriLor.FenbeLio.Error FenbeLioError;

        /// <summary>
        /// Request status description.
        /// </summary>
        public string Description;

        /// <summary>
        /// Copies the backend error, HTTP code and description. MMServerError keeps its default
        /// value.
        /// </summary>
        public RequestStatus(MelriLor.FenbeLio.RequestStatus status)
        {
            this.FenbeLioError = status.FenbeLioError;
            this.HttpStatusCode = status.HttpStatusCode;
            this.Description = status.Description;
        }

        public RequestStatus(Error error, string description)
        {
            this.MMServerError = error;
            this.Description = description;
        }

        /// <summary>
        /// A status built from a description alone always counts as failed.
        /// </summary>
        public RequestStatus(string description) : this(Error.UnknownError, description) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestStatus"/> class.
        /// </summary>
        /// <param name="dict">Dict.</param>
        public RequestStatus(System.Collections.Generic.IDictionary<string, object> dict)
        {
            // A "code" that is not a defined Error maps to UnknownError. If there is no code,
            // MMServerError keeps its default value.
            int code = (int) Error.None;
            if (Helpers.TryGetTypedValue(dict, "code", (int) Error.UnknownError, out code))
            {
                if (Enum.IsDefined(typeof(Error), code))
                {
                    this.MMServerError = (Error) code;
                }
                else
                {
                    this.MMServerError = Error.UnknownError;
                }
            }

            Helpers.TryGetTypedValue(dict, "message", out this.Description);
        }

        private static readonly char[] s_headerSplit = new char[] { ' ' };

        /// <summary>
        /// Expects a status line such as "HTTP/1.1 404 Not Found", where the second token is the
        /// code. In that example, 404 is stored.
        /// </summary>
        public void SetStatusFromHeader(string header)
        {
            string[] split = header.Split(s_headerSplit);
            if (split.Length > 1)
            {
                // If the code cannot be parsed, the HTTP status is left as 0.
                int.TryParse(split[1], out this.HttpStatusCode);

                // Any HTTP status of 400 or above is marked as failed when the server reported no
                // error of its own.
                if (this.HttpStatusCode >= 400 && this.MMServerError == Error.None)
                {
                    this.MMServerError = Error.UnknownError;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("[RequestStatus: HttpStatusCode={0}, FenbeLioError={1}, Description={2}]", HttpStatusCode, MMServerError, Description);
        }
    }

    /// <summary>
    /// Request contains the necessary data for server requests
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Request type
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Used for server queries
            /// </summary>
            GET,

            /// <summary>
            /// Used for server calls
            /// </summary>
            POST
        };

        private Action<Request> m_onCompleteCallback;
        private System.Collections.Generic.IDictionary<string, object> m_responseData;
        private bool m_verifyMessage = true;
        private bool m_requiresSession = true;

        private System.Collections.Generic.Dictionary<string, object> m_requestData = new System.Collections.Generic.Dictionary<string, object>();

        public Request(string url)
        {
            this.URL = url;
            this.IsComplete = false;
            this.Status = null;
            // A value of MinValue marks the request as not started or not ended, which RunTime
            // relies on.
            this.StartTime = float.MinValue;
            this.EndTime = float.MinValue;
            // Requests default to POST unless the user constructor is given another type.
            this.RequestType = Type.POST;
        }

        public Request(string url, MelriLor.FenbeLio.User user, Type type = Type.POST)
            : this(url)
        {
            this.User = user;
            this.RequestType = type;
        }

        public Type RequestType { get; set; }

        /// <summary>
        /// Should this message be verified, or should it be viewed as skippable
        /// </summary>
        /// <value><c>true</c> if verify message; otherwise, <c>false</c>.</value>
        public bool VerifyMessage
        {
            get
            {
                return this.m_verifyMessage;
            }
            set
            {
                this.m_verifyMessage = value;
            }
        }

        /// <summary>
        /// Does this request require a valid game session
        /// </summary>
        /// <value><c>true</c> if requires session; otherwise, <c>false</c>.</value>
        public bool RequiresSession
        {
            get
            {
                return this.m_requiresSession;
            }
            set
            {
                this.m_requiresSession = value;
            }
        }

        /// <summary>
        /// The URL being accessed
        /// </summary>
        public string URL { get; private set; }

        /// <summary>
        /// The request status
        /// </summary>
        /// <value>The status.</value>
        public RequestStatus Status { get; private set; }

        /// <summary>
        /// Has the request completed
        /// </summary>
        /// <value><c>true</c> if this instance is complete; otherwise, <c>false</c>.</value>
        public bool IsComplete { get; private set; }

        /// <summary>
        /// Was the requet successful
        /// </summary>
        /// <value><c>true</c> if this instance is successful; otherwise, <c>false</c>.</value>
        public bool IsSuccessful
        {
            get
            {
                // A completed request with no status counts as successful.
                return this.IsComplete && (this.Status == null || this.Status.MMServerError == Error.None);
            }
        }

        /// <summary>
        /// The user affected by the request
        /// </summary>
        /// <value>The user.</value>
        public MelriLor.FenbeLio.User User { get; private set; }

        /// <summary>
        /// Request start time
        /// </summary>
        /// <value>The start time.</value>
        public float StartTime { get; private set; }

        /// <summary>
        /// Request end time
        /// </summary>
        /// <value>The end time.</value>
        public float EndTime { get; private set; }

        /// <summary>
        /// Gets the run time.
        /// </summary>
        /// <value>The run time.</value>
        public float RunTime
        {
            // After completion this returns the elapsed time. While running it returns the live
            // elapsed time. It returns 0 before Begin. For example, a start at 10.0 and an end at
            // 12.5 gives 2.5.
            get
            {
                if (this.EndTime > this.StartTime)
                {
                    return this.EndTime - this.StartTime;
                }
                else if (this.StartTime > 0)
                {
                    return UnityEngine.Time.realtimeSinceStartup - this.StartTime;
                }

                return 0;
            }
        }

        /// <summary>
        /// The response for this request.
        /// </summary>
        /// <value>The response data.</value>
        public System.Collections.Generic.IDictionary<string, object> ResponseData
        {
            get
            {
                return m_responseData;
            }
        }

        public System.Collections.Generic.IDictionary<string, object> RequestData
        {
            get
            {
                return this.m_requestData;
            }
        }

        /// <summary>
        /// Sets an on complete callback
        /// </summary>
        /// <param name="onCompleteCallback">On complete callback.</param>
        public void SetCompleteCallback(Action<Request> onCompleteCallback)
        {
            this.m_onCompleteCallback = onCompleteCallback;
        }

        public void SetArgument(string key, object value)
        {
            this.m_requestData[key] = value;
        }

        /// <summary>
        /// Begins the request
        /// </summary>
        public void Begin()
        {
            this.StartTime = UnityEngine.Time.realtimeSinceStartup;
        }

        /// <summary>
        /// End the request and set its status 
        /// </summary>
        /// <param name="status">Status.</param>
        public void Complete(RequestStatus status, System.Collections.Generic.IDictionary<string, object> response)
        {
            // Only the first completion counts. Later calls are ignored and the callback never
            // fires twice.
            if (this.IsComplete == false)
            {
                this.EndTime = UnityEngine.Time.realtimeSinceStartup;
                this.Status = status;

                // This is set before the callback so the callback sees a completed request.
                this.IsComplete = true;

                this.m_responseData = response;

                if (this.m_onCompleteCallback != null)
                {
                    this.m_onCompleteCallback(this);
                }
            }
        }

        public override string ToString()
        {
            return string.Format("[Request: VerifyMessage={0}, RequiresSession={1}, URL={2}, Status={3}, IsComplete={4}, IsSuccessful={5}, User={6}, StartTime={7}, EndTime={8}, RunTime={9}]", VerifyMessage, RequiresSession, URL, Status, IsComplete, IsSuccessful, User != null ? User.FenbeLioID : -1, StartTime, EndTime, RunTime);
        }
    }
}
