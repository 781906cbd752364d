namespace MM.Online
{
    using System.Collections;

    /// <summary>
    /// The result of a game-server call: yield it (or Wait()) until the service has completed it with its data.
    /// </summary>
    public class AsyncMMOperation<T> : UnityEngine.CustomYieldInstruction
    {
        public AsyncMMOperation(Request request)
        {
            this.Request = request;
        }

        public Request Request { get; private set; }

        public T Data { get; private set; }

        public bool IsComplete { get; private set; }

        public bool IsSuccessful
        {
            get { return this.IsComplete && (this.Request != null ? this.Request.IsSuccessful : this.Data is ServerResponse && ((ServerResponse)(object)this.Data).Success); }
        }

        public void Complete(T data)
        {
            this.Data = data;
            this.IsComplete = true;
        }

        public override bool keepWaiting
        {
            get { return !this.IsComplete; }
        }

        public IEnumerator Wait()
        {
            while (!this.IsComplete)
            {
                yield return null;
            }
        }
    }
}
