/*
 * Wraps one beas.exe HTTP endpoint on a local port, either started as a managed process or
 * external. A one-slot semaphore lets one request use it at a time. A health flag, usage
 * timestamps and an idle test track its state. Kill and Dispose stop only managed processes, never
 * external ones.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Net.Sockets;

namespace BeasBusiness.Others.LegacyApi;

internal class LegacyApiInstance : IDisposable
{
    /// <summary>
    /// The single slot means at most one lease holds this instance at any time.
    /// </summary>
    private readonly SemaphoreSlim semaphore = new(1, 1);
    private readonly Process process;
    private bool disposed;

    public int Port { get; }
    public Uri BaseAddress => new($"http://localhost:{Port}");
    public bool IsExternal { get; }
    public string CompanyDB { get; }
    public bool IsHealthy { get; private set; } = true;
    /// <summary>
    /// Busy exactly while the one slot is taken.
    /// </summary>
    public bool IsBusy => semaphore.CurrentCount == 0;
    public DateTime LastUsedUtc { get; private set; } = DateTime.UtcNow;
    /// <summary>
    /// MinValue means the instance has never been verified.
    /// </summary>
    public DateTime LastVerifiedUtc { get; private set; } = DateTime.MinValue;
    public DateTime StartedAtUtc { get; } = DateTime.UtcNow;
    internal int DbConnectionId { get; set; }

    /// <summary>
    /// True when the managed beas.exe process has exited. Always false for an external instance,
    /// which is not ours to close.
    /// </summary>
    public bool IsManagedProcessExited => !IsExternal && process != null && process.HasExited;

    public LegacyApiInstance(int port, string companyDB, Process process, bool isExternal)
    {
        Port = port;
        CompanyDB = companyDB;
        this.process = process;
        IsExternal = isExternal;
    }

    /// <summary>
    /// An unhealthy instance is refused at once, without waiting on the semaphore.
    /// </summary>
    public async Task<bool> TryAcquireAsync(TimeSpan timeout, CancellationToken ct)
    {
        if (!IsHealthy)
        {
            return false;
        }

        var acquired = await semaphore.WaitAsync(timeout, ct);

        if (acquired)
        {
            LastUsedUtc = DateTime.UtcNow;
        }

        return acquired;
    }

    public void Release()
    {
        // A surplus Release is ignored, so releasing twice does no harm.
        try { semaphore.Release(); }
        catch (SemaphoreFullException) { }
    }

    public async Task<bool> CheckHealthAsync(HttpClient httpClient)
    {
        // An exited managed process is marked unhealthy without any network call.
        if (!IsExternal && process != null && process.HasExited)
        {
            IsHealthy = false;
            return false;
        }

        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            // Any HTTP answer, even an error status, counts as healthy. Only an exception or the
            // 5-second timeout falls through.
            using var response = await httpClient.GetAsync(BaseAddress, cts.Token);
            IsHealthy = true;
            return true;
        }
        catch
        {
            try
            {
                using var tcp = new TcpClient();
                // If the port still accepts a TCP connection, the instance counts as healthy. If
                // that also fails, it returns false and IsHealthy stays as it was.
                await tcp.ConnectAsync("localhost", Port);
                IsHealthy = true;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    public void MarkVerified()
    {
        LastVerifiedUtc = DateTime.UtcNow;
    }

    public void MarkUnhealthy()
    {
        IsHealthy = false;
    }

    /// <summary>
    /// An instance holding its own request is doing its job and is never idle.
    /// </summary>
    public bool IsIdle(TimeSpan idleThreshold)
    {
        if (IsExternal)
        {
            return false;
        }

        // An instance holding its own request is never idle.
        if (semaphore.CurrentCount == 0)
        {
            return false;
        }

        return DateTime.UtcNow - LastUsedUtc > idleThreshold;
    }

    public void Kill()
    {
        if (IsExternal || process == null)
        {
            return;
        }

        try
        {
            if (!process.HasExited)
            {
                // Kills child processes too, then waits up to 5 seconds for the exit. Errors are
                // ignored.
                process.Kill(entireProcessTree: true);
                process.WaitForExit(5000);
            }
        }
        catch
        {
        }
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        // Set first so that a second Dispose returns at once.
        disposed = true;
        Kill();
        process?.Dispose();
        semaphore.Dispose();
    }
}
