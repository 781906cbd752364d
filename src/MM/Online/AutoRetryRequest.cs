/*
 * Repeats a game-server call built by a factory until it succeeds or the caller stops. Create
 * wraps the factory in a handler whose Execute coroutine calls it afresh each attempt, waits on
 * the returned operation, and then either ends, waits with backoff, or shows an error popup,
 * running an optional callback before each retry.
 */
namespace MM.Online
{
    using System;
    using System.Collections;
    using UnityEngine;

    public static class AutoRetryRequest
    {
        public static AutoRetryRequestHandler<T> Create<T>(Func<AsyncMMOperation<T>> call)
        {
            return new AutoRetryRequestHandler<T>(call);
        }
    }

    /// <summary>
    /// Makes a call again until it succeeds. Unless silent, each failure asks the player first whether to retry
    /// (or, when allowed, to give up); a silent retry waits a little longer each time. Given the errors it handles,
    /// any other error ends it.
    /// </summary>
    public class AutoRetryRequestHandler<T>
    {
        private const float c_silentRetryDelayMax = 30f;

        private Func<AsyncMMOperation<T>> m_call;

        public AutoRetryRequestHandler(Func<AsyncMMOperation<T>> call)
        {
            this.m_call = call;
        }

        public AsyncMMOperation<T> Request { get; private set; }

        public int Attempts { get; private set; }

        /// <summary>
        /// handledErrors, when given, limits retries to those server errors; a null array retries
        /// every failure.
        /// </summary>
        public IEnumerator Execute(bool allowQuit = false, bool allowBusy = false, string buttonLine = null, bool silent = false, Action onRetry = null, Error[] handledErrors = null)
        {
            float delay = 0.5f;
            while (true)
            {
                this.Attempts++;
                // A fresh operation each attempt; Request always points at the latest one.
                this.Request = this.m_call();
                if (allowBusy)
                {
                    RequestBlockerScreen.Instance.Show();
                }

                yield return this.Request.Wait();

                if (allowBusy)
                {
                    RequestBlockerScreen.Instance.Hide();
                }

                if (this.Request.IsSuccessful || (handledErrors != null && Array.IndexOf(handledErrors, this.Request.Request.Status.MMServerError) < 0))
                {
                    yield break;
                }

                if (silent)
                {
                    yield return new WaitForSecondsRealtime(delay);
                    // Backoff doubles from 0.5 s: 0.5, 1, 2, 4, 8, 16, then stays at 30; real time
                    // is used, so a zero time scale does not stall it.
                    delay = Mathf.Min(c_silentRetryDelayMax, delay * 2f);
                }
                else
                {
                    ErrorContext context = new ErrorContext(this.Request.Request.Status, "RETRY", allowQuit ? buttonLine : null);
                    yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);
                    // Only with allowQuit is the button line passed and a No answer honoured;
                    // otherwise the loop retries after the popup closes.
                    if (allowQuit && context.Result == ErrorContext.Response.No)
                    {
                        yield break;
                    }
                }

                if (onRetry != null)
                {
                    onRetry();
                }
            }
        }
    }
}
