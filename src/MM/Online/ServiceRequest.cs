namespace MM.Online
{
    using System.Collections;

    /// <summary>
    /// A game-server job that a coroutine yields on: it runs ProcessRequest to its end, which sets Status and IsSuccessful.
    /// </summary>
    public abstract class ServiceRequest : IEnumerator
    {
        private IEnumerator m_process;

        public RequestStatus Status { get; protected set; }

        public bool IsSuccessful { get; protected set; }

        public bool IsComplete { get; private set; }

        public object Current
        {
            get { return this.m_process != null ? this.m_process.Current : null; }
        }

        protected abstract IEnumerator ProcessRequest();

        public bool MoveNext()
        {
            if (this.IsComplete)
            {
                return false;
            }

            if (this.m_process == null)
            {
                this.m_process = this.ProcessRequest();
            }

            if (this.m_process.MoveNext())
            {
                return true;
            }

            this.IsComplete = true;
            return false;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Makes sure the player is logged in to the game server; a failed login leaves its status here.
        /// </summary>
        protected IEnumerator TryLogin()
        {
            LoginMMServer login = MonsterMasterUser.Login(null, null);
            yield return login;

            if (!login.IsSuccessful)
            {
                this.Status = login.Status;
            }
        }
    }
}
