using System.Diagnostics;
using System.Net.Http;
using System.Net.Sockets;
using BeasBusiness.Models.LegacyApi;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Others.LegacyApi;

/// <summary>
/// The pool of legacy engine processes (beas.exe in API mode): one or more per company, each
/// serving HTTP on its own port from <see cref="LegacyApiSettings.BasePort"/> upward.
/// </summary>
public class LegacyApiProcessManager
{
    private readonly LegacyApiSettings settings;
    private readonly LegacyApiConnectionStore connectionStore;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<LegacyApiProcessManager> logger;
    private readonly SemaphoreSlim poolLock = new(1, 1);
    private readonly List<LegacyApiInstance> instances = new();
    /// <summary>Ports reserved by starts in progress (guarded by <c>lock (instances)</c>), so starts run outside the pool lock.</summary>
    private readonly List<(int Port, string CompanyDB)> starting = new();

    public LegacyApiProcessManager(
        IOptions<LegacyApiSettings> settings,
        LegacyApiConnectionStore connectionStore,
        IHttpClientFactory httpClientFactory,
        ILogger<LegacyApiProcessManager> logger)
    {
        this.settings = settings.Value;
        this.connectionStore = connectionStore;
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    /// <summary>
    /// Leases a free, healthy instance of the company, starting one while the company has fewer
    /// than <see cref="LegacyApiSettings.MaxInstancesPerCompany"/>; otherwise waits for one to free up.
    /// A start runs outside the pool lock (its port is reserved), so other companies and freed instances
    /// are not held up while an engine starts.
    /// </summary>
    public async Task<LegacyApiLease> AcquireInstanceAsync(string companyDB, CancellationToken ct = default)
    {
        var deadline = DateTime.UtcNow.AddSeconds(settings.RequestTimeoutSeconds);
        // A debug engine is one process run by hand on DebugPort: one instance per company leans on it.
        var cap = settings.DebugPort > 0 ? 1 : Math.Max(1, settings.MaxInstancesPerCompany);
        while (true)
        {
            ct.ThrowIfCancellationRequested();
            LegacyApiInstance? leased = null;
            int? reservedPort = null;
            await poolLock.WaitAsync(ct);
            try
            {
                await RemoveDeadAsync(companyDB);
                foreach (var instance in ForCompany(companyDB))
                {
                    if (await instance.TryAcquireAsync(TimeSpan.Zero, ct)) { leased = instance; break; }
                }
                if (leased == null && ForCompany(companyDB).Count() + StartingFor(companyDB) < cap)
                    reservedPort = await ReservePortAsync(companyDB);
            }
            finally
            {
                poolLock.Release();
            }
            if (leased != null) return Lease(leased);
            if (reservedPort != null) return Lease(await StartInstanceAsync(companyDB, reservedPort.Value, ct));
            if (DateTime.UtcNow >= deadline)
                throw new LegacyApiException($"All {cap} legacy API instances of '{companyDB}' are busy.");
            await Task.Delay(200, ct);
        }
    }

    /// <summary>Adopts the instances the database lists as active for the company and that answer.</summary>
    public async Task EnsureDetectedAsync(string companyDB)
    {
        try
        {
            foreach (var (port, company) in await connectionStore.GetActiveConnectionsAsync(companyDB))
            {
                if (!string.Equals(company, companyDB, StringComparison.OrdinalIgnoreCase)) continue;
                await poolLock.WaitAsync();
                try
                {
                    // Starts run outside the pool lock, so the list is read and changed under its own lock.
                    bool known;
                    lock (instances) known = instances.Any(i => i.Port == port) || starting.Any(s => s.Port == port);
                    if (known) continue;
                    var external = new LegacyApiInstance(port, company, null, isExternal: true);
                    if (await external.CheckHealthAsync(httpClientFactory.CreateClient("LegacyApiInternal")))
                    {
                        external.MarkVerified();
                        lock (instances) instances.Add(external);
                        logger.LogInformation("Adopted the running legacy API instance on port {Port} for {CompanyDB}", port, company);
                    }
                    else
                    {
                        external.Dispose();
                        await connectionStore.MarkOrphanedConnectionEndedAsync(port, company);
                    }
                }
                finally
                {
                    poolLock.Release();
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Legacy API detection failed for {CompanyDB}", companyDB);
        }
    }

    public LegacyApiStatusDto GetStatus(string? companyDB = null)
    {
        lock (instances)
        {
            return new LegacyApiStatusDto
            {
                ExecutablePath = settings.ExecutablePath,
                BasePort = settings.BasePort,
                MaxInstancesPerCompany = settings.MaxInstancesPerCompany,
                RequestTimeoutSeconds = settings.RequestTimeoutSeconds,
                StartupTimeoutSeconds = settings.StartupTimeoutSeconds,
                DebugPort = settings.DebugPort,
                Instances = instances
                    .Where(i => companyDB == null || string.Equals(i.CompanyDB, companyDB, StringComparison.OrdinalIgnoreCase))
                    .Select(i => new LegacyApiInstanceDto
                    {
                        Port = i.Port,
                        CompanyDB = i.CompanyDB,
                        IsExternal = i.IsExternal,
                        IsHealthy = i.IsHealthy && !i.IsManagedProcessExited,
                        IsBusy = i.IsBusy,
                        StartedAtUtc = i.StartedAtUtc,
                        LastUsedUtc = i.LastUsedUtc,
                    }).ToList(),
            };
        }
    }

    /// <summary>Ends the instance on the port (of the company, when given); the next call starts a fresh one.</summary>
    public async Task KillInstance(int port, string? companyDB = null)
    {
        LegacyApiInstance? instance;
        await poolLock.WaitAsync();
        try
        {
            lock (instances)
                instance = instances.FirstOrDefault(i => i.Port == port
                    && (companyDB == null || string.Equals(i.CompanyDB, companyDB, StringComparison.OrdinalIgnoreCase)));
            if (instance != null) Remove(instance);
        }
        finally
        {
            poolLock.Release();
        }
        if (instance == null)
        {
            // Not in the pool: a port the database still lists as active is closed there; any other port is
            // unknown (404 at the caller).
            var recorded = await connectionStore.GetActiveConnectionsAsync(companyDB);
            if (!recorded.Any(c => c.Port == port))
                throw new KeyNotFoundException($"No legacy API instance runs on port {port}.");
            await connectionStore.MarkOrphanedConnectionEndedAsync(port, companyDB);
            return;
        }
        await connectionStore.RecordConnectionEndAsync(instance, "Killed");
        instance.Dispose();
    }

    /// <summary>Ends every instance this service started (on shutdown).</summary>
    public void ShutdownAll()
    {
        List<LegacyApiInstance> all;
        lock (instances) { all = instances.ToList(); instances.Clear(); }
        foreach (var instance in all)
        {
            try { connectionStore.RecordConnectionEndAsync(instance, "Shutdown").GetAwaiter().GetResult(); }
            catch (Exception ex) { logger.LogWarning(ex, "Could not record the end of port {Port}", instance.Port); }
            instance.Dispose();
        }
    }

    private int StartingFor(string companyDB)
    {
        lock (instances)
            return starting.Count(s => string.Equals(s.CompanyDB, companyDB, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Reserves the first port from BasePort that no instance uses, no start has reserved and nothing listens
    /// on (a port in use elsewhere is recorded for the client); DebugPort when a debug engine is set.
    /// </summary>
    private async Task<int> ReservePortAsync(string companyDB)
    {
        int port = settings.DebugPort > 0 ? settings.DebugPort : settings.BasePort;
        while (settings.DebugPort <= 0)
        {
            lock (instances)
                while (instances.Any(i => i.Port == port) || starting.Any(s => s.Port == port)) port++;
            if (!IsPortListening(port)) break;
            await connectionStore.RecordPortInUseErrorAsync(companyDB, port, $"Port {port} is in use by another process.");
            port++;
        }
        lock (instances) starting.Add((port, companyDB));
        return port;
    }

    private IEnumerable<LegacyApiInstance> ForCompany(string companyDB)
    {
        lock (instances)
            return instances.Where(i => string.Equals(i.CompanyDB, companyDB, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    private void Remove(LegacyApiInstance instance)
    {
        lock (instances) instances.Remove(instance);
    }

    /// <summary>
    /// Drops exited processes and free instances that fail a new check: those marked unhealthy, and adopted
    /// ones, whose process this service does not watch (a stale registration whose engine has died).
    /// </summary>
    private async Task RemoveDeadAsync(string companyDB)
    {
        foreach (var instance in ForCompany(companyDB))
        {
            if (instance.IsBusy) continue;
            bool dead = instance.IsManagedProcessExited
                || ((!instance.IsHealthy || instance.IsExternal) && !await instance.CheckHealthAsync(httpClientFactory.CreateClient("LegacyApiInternal")));
            if (!dead) continue;
            Remove(instance);
            logger.LogWarning("Legacy API instance on port {Port} for {CompanyDB} is gone; it will be replaced", instance.Port, instance.CompanyDB);
            await connectionStore.RecordConnectionEndAsync(instance, "Unhealthy");
            instance.Dispose();
        }
    }

    /// <summary>Starts the engine on the reserved port and returns it leased (added to the pool as busy).</summary>
    private async Task<LegacyApiInstance> StartInstanceAsync(string companyDB, int port, CancellationToken ct)
    {
        LegacyApiInstance? instance = null;
        try
        {
            if (settings.DebugPort > 0)
            {
                // A debug engine runs by hand on DebugPort and serves every company.
                instance = new LegacyApiInstance(port, companyDB, null, isExternal: true);
            }
            else
            {
                // A full path, so the existence check and the start look at the same file whatever the
                // working directory (a relative FileName is not resolved against WorkingDirectory).
                var executable = Path.GetFullPath(settings.ExecutablePath);
                if (!File.Exists(executable))
                    throw new LegacyApiException($"The legacy API cannot be started: '{executable}' does not exist.");

                Process process;
                try
                {
                    process = Process.Start(new ProcessStartInfo
                    {
                        FileName = executable,
                        Arguments = $"apiport={port} database={companyDB.Replace(' ', '³')}",
                        WorkingDirectory = Path.GetDirectoryName(executable) ?? string.Empty,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    }) ?? throw new LegacyApiException($"'{executable}' did not start a process.");
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    throw new LegacyApiException($"The legacy API cannot be started: '{executable}' failed to start ({ex.Message}).", ex);
                }
                instance = new LegacyApiInstance(port, companyDB, process, isExternal: false);
                logger.LogInformation("Starting legacy API instance on port {Port} for {CompanyDB} (process {ProcessId})", port, companyDB, process.Id);

                var until = DateTime.UtcNow.AddSeconds(settings.StartupTimeoutSeconds);
                while (!IsPortListening(port))
                {
                    if (process.HasExited)
                        throw new LegacyApiException($"The legacy API for '{companyDB}' exited with code {process.ExitCode} before it answered on port {port}.");
                    if (DateTime.UtcNow >= until)
                        throw new LegacyApiException($"The legacy API on port {port} for '{companyDB}' did not answer within {settings.StartupTimeoutSeconds} s.");
                    await Task.Delay(100, ct);
                }
                await instance.CheckHealthAsync(httpClientFactory.CreateClient("LegacyApiInternal"));
                instance.MarkVerified();
            }
            // Leased before it joins the pool, so the caller that started it gets it.
            await instance.TryAcquireAsync(TimeSpan.Zero, ct);
            lock (instances) instances.Add(instance);
        }
        catch
        {
            instance?.Dispose();
            throw;
        }
        finally
        {
            lock (instances) starting.Remove((port, companyDB));
        }
        if (!instance.IsExternal) await connectionStore.RecordConnectionStartAsync(instance);
        return instance;
    }

    private LegacyApiLease Lease(LegacyApiInstance instance)
    {
        var client = httpClientFactory.CreateClient("LegacyApiInternal");
        client.BaseAddress = instance.BaseAddress;
        client.Timeout = TimeSpan.FromSeconds(settings.RequestTimeoutSeconds);
        return new LegacyApiLease(client, () =>
        {
            try
            {
                instance.Release();
            }
            catch (ObjectDisposedException)
            {
                // Killed or shut down while leased: there is nothing left to give back.
                return;
            }
            _ = connectionStore.RecordConnectionActivityAsync(instance);
        }, instance.MarkUnhealthy);
    }

    private static bool IsPortListening(int port)
    {
        try
        {
            using var tcp = new TcpClient();
            return tcp.ConnectAsync("localhost", port).Wait(300) && tcp.Connected;
        }
        catch
        {
            return false;
        }
    }
}
