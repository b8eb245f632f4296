using BeasBusiness.Models.LegacyApi;
using BeasBusiness.Others.LegacyApi;

using Microsoft.Extensions.Options;

namespace ValdaVex.Workers;

/// <summary>
/// Runs alongside the legacy engine for the lifetime of the host: once startup has moved on,
/// it logs the engine's environment diagnostics, and on host shutdown it stops the engine via
/// <see cref="LegacyApiProcessManager.ShutdownAll"/>.
/// </summary>
internal class LegacyApiLifecycleService : BackgroundService
{
    private readonly LegacyApiProcessManager processManager;
    private readonly LegacyApiSettings settings;
    private readonly ILogger<LegacyApiLifecycleService> logger;

    public LegacyApiLifecycleService(
        LegacyApiProcessManager processManager,
        IOptions<LegacyApiSettings> settings,
        ILogger<LegacyApiLifecycleService> logger)
    {
        this.processManager = processManager;
        this.settings = settings.Value;
        this.logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Task.Yield hands control back to the host, so StartAsync completes before Inspect does
        // its synchronous file-system work.
        await LeaveStartupPathBeforeTouchingAnUnreachableShareAsync();

        // ExecuteAsync ends after this one report; the service stays registered only so that
        // StopAsync can shut the engine down.
        LegacyApiEnvironmentDiagnostics.LogReport(logger, LegacyApiEnvironmentDiagnostics.Inspect(settings));
    }

    /// <summary>
    /// Defers the first synchronous touch of the engine's working area
    /// (<see cref="LegacyApiEnvironmentDiagnostics.Inspect"/>) off the host's startup path, so a
    /// slow or unreachable share cannot hold up the start of the web server.
    /// </summary>
    private static async Task LeaveStartupPathBeforeTouchingAnUnreachableShareAsync()
    {
        await Task.Yield();
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        // Engine processes are stopped before base.StopAsync waits on ExecuteAsync, so a
        // diagnostics pass still in progress cannot delay the shutdown.
        processManager.ShutdownAll();
        return base.StopAsync(cancellationToken);
    }
}
