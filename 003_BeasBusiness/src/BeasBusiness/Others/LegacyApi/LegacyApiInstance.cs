using System.Diagnostics;
using System.Net.Http;

namespace BeasBusiness.Others.LegacyApi
{
    /// <summary>
    /// Represents a running instance of BEAS.Control.API with its own port and state.
    /// Thread-safe: only one request can use this instance at a time.
    /// </summary>
    internal class LegacyApiInstance : IDisposable
    {
        /// <summary>
        /// The count of 1 is what makes the instance single-use. Acquire and Release must always
        /// pair up.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new(1, 1);
        private readonly Process? process;
        private bool disposed;

        public int Port { get; }
        /// <summary>
        /// A new Uri is built on every read.
        /// </summary>
        public Uri BaseAddress => new($"http://localhost:{Port}");

        /// <summary>True if detected on startup (not managed by this service).</summary>
        public bool IsExternal { get; }

        /// <summary>The CompanyDB this instance is configured for.</summary>
        public string CompanyDB { get; }

        /// <summary>Whether a request is currently using this instance.</summary>
        public bool IsBusy => semaphore.CurrentCount == 0;

        /// <summary>
        /// Database connection id this instance is bound to.
        /// </summary>
        internal int DbConnectionId { get; set; }

        /// <summary>Whether the instance passed the last health check.</summary>
        public bool IsHealthy { get; private set; } = true;

        /// <summary>When the instance was last acquired or started.</summary>
        public DateTime LastUsedUtc { get; private set; } = DateTime.UtcNow;

        /// <summary>When the last successful health check was performed.</summary>
        public DateTime LastVerifiedUtc { get; private set; } = DateTime.MinValue;

        /// <summary>When the instance was started.</summary>
        public DateTime StartedAtUtc { get; } = DateTime.UtcNow;

        public LegacyApiInstance(int port, string companyDB, Process? process, bool isExternal)
        {
            Port = port;
            CompanyDB = companyDB;
            this.process = process;
            IsExternal = isExternal;
        }

        /// <summary>
        /// Tries to acquire exclusive access to this instance.
        /// </summary>
        /// <param name="timeout">How long to wait for the instance to become available.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>True if acquired, false if timed out.</returns>
        public async Task<bool> TryAcquireAsync(TimeSpan timeout, CancellationToken ct)
        {
            // An unhealthy instance fails at once without waiting. Only a successful health check
            // clears the flag.
            if (!IsHealthy) return false;
            // The timeout expiring returns false, while cancellation throws
            // OperationCanceledException.
            var acquired = await semaphore.WaitAsync(timeout, ct);
            if (acquired) LastUsedUtc = DateTime.UtcNow;
            return acquired;
        }

        /// <summary>
        /// Releases the instance for other requests.
        /// </summary>
        public void Release()
        {
            // A second Release is swallowed, so a double release cannot raise the count above 1.
            try { semaphore.Release(); }
            catch (SemaphoreFullException) { /* already released — safe on unexpected paths */ }
        }

        /// <summary>
        /// Checks if the instance is healthy by making a simple HTTP GET request.
        /// </summary>
        public async Task<bool> CheckHealthAsync(HttpClient httpClient)
        {
            // Exited is checked only for processes this service started. For an external instance
            // only the network probe decides.
            if (!IsExternal && process != null && process.HasExited)
            {
                IsHealthy = false;
                return false;
            }

            try
            {
                // The 5 s limit applies to the HTTP GET only; the TCP fallback below has no
                // timeout of its own.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));

                // Any HTTP response (even 500/404) proves beas.exe is alive.
                using var response = await httpClient.GetAsync(BaseAddress, cts.Token);

                // Setting this back to true re-enables instances marked unhealthy earlier.
                IsHealthy = true;
                return true;
            }
            catch
            {
                // A timeout/exception on the root GET can mean the API is busy
                // with a long functional request, not that it is dead.
                // Fall back to a TCP connection probe to confirm the process is
                // alive and accepting connections.
                try
                {
                    using var tcp = new System.Net.Sockets.TcpClient();
                    // Any process accepting on the port passes this probe, not only beas.exe.
                    await tcp.ConnectAsync("localhost", Port);
                    IsHealthy = true;
                    return true;
                }
                catch
                {
                    // Not listening at all.
                    return false;
                }
            }
        }

        /// <summary>
        /// Marks the instance as unhealthy without requiring an HTTP check.
        /// Used when an HTTP request fails and we know the instance is likely dead.
        /// </summary>
        public void MarkUnhealthy() => IsHealthy = false;

        /// <summary>
        /// Whether the instance has been idle (not in use) for longer than the threshold.
        /// External instances never count as idle.
        /// </summary>
        public bool IsIdle(TimeSpan idleThreshold)
        {
            // External instances are never reported idle, so they are never reaped for idleness.
            if (IsExternal) return false;

            // Skip instances that are currently acquired. A thread may have
            // taken the semaphore but not yet updated LastUsedUtc.
            if (semaphore.CurrentCount == 0) return false;

            // Example: last used 10 min ago with a threshold of 5 min gives true.
            return (DateTime.UtcNow - LastUsedUtc) > idleThreshold;
        }

        /// <summary>
        /// Marks this instance as verified healthy (after a lightweight HTTP probe).
        /// </summary>
        public void MarkVerified() => LastVerifiedUtc = DateTime.UtcNow;

        /// <summary>
        /// Whether the process we started has exited unexpectedly.
        /// </summary>
        public bool IsManagedProcessExited => !IsExternal && process != null && process.HasExited;

        /// <summary>
        /// Terminates a managed (non-external) child process, if it is still running.
        /// Does nothing for external instances or when no process was started.
        /// </summary>
        public void Kill()
        {
            // Processes this service did not start are never killed.
            if (IsExternal || process == null) return;

            try
            {
                if (!process.HasExited)
                {
                    // The whole process tree is killed so no child of beas.exe keeps running. The
                    // wait is capped at 5 s.
                    process.Kill(entireProcessTree: true);
                    process.WaitForExit(5000);
                }
            }
            catch
            {
                // Process may have already exited, or we lack access — ignore
            }
        }

        public void Dispose()
        {
            // Repeated Dispose calls are ignored.
            if (disposed) return;
            disposed = true;

            Kill();
            process?.Dispose();
            // The semaphore is disposed last, after the process is gone. Using the instance after
            // disposal throws ObjectDisposedException.
            semaphore.Dispose();
        }
    }
}
