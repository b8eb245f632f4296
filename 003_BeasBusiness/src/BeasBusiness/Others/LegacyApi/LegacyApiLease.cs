using System.Net.Http;

namespace BeasBusiness.Others.LegacyApi
{
    /// <summary>
    /// Represents a temporary access to a Legacy API instance.
    /// Must be disposed to release the instance back to the pool.
    /// </summary>
    public class LegacyApiLease : IAsyncDisposable
    {
        private readonly Action releaseAction;
        private readonly Action? markUnhealthyAction;
        private bool disposed;

        /// <summary>
        /// The HttpClient to use for requests to this instance.
        /// </summary>
        public HttpClient HttpClient { get; }

        /// <summary>
        /// The HttpClient belongs to the caller and is not disposed by the lease.
        /// </summary>
        internal LegacyApiLease(HttpClient httpClient, Action releaseAction, Action? markUnhealthyAction = null)
        {
            HttpClient = httpClient;
            this.releaseAction = releaseAction;
            this.markUnhealthyAction = markUnhealthyAction;
        }

        /// <summary>
        /// Marks the underlying instance as unhealthy so that the next acquire
        /// will trigger a health check or respawn. Call after an HTTP failure
        /// that indicates the instance may be dead.
        /// </summary>
        public void MarkUnhealthy() => markUnhealthyAction?.Invoke();

        /// <summary>
        /// Releases at most once, so a second dispose cannot free a slot held by someone else.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            if (!disposed)
            {
                disposed = true;
                releaseAction();
            }
            return ValueTask.CompletedTask;
        }
    }
}
