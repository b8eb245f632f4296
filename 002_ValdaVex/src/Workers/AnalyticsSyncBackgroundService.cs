using BeasBusiness.Data;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Services.Implementations.Views.Analytics;
using Microsoft.Extensions.Options;

namespace ValdaVex.Workers;

/// <summary>
/// Cykliczna synchronizacja danych analitycznych do centralnego collectora.
/// Co <c>Sync.IntervalHours</c> uruchamia synchronizację wszystkich tenantów.
/// Sama komunikacja siedzi w <see cref="AnalyticsSyncOrchestrator"/>
/// — ten worker odpowiada tylko za harmonogram.
/// </summary>
internal class AnalyticsSyncBackgroundService : PeriodicWorker
{
    /// <summary>
    /// Chwila po starcie serwera, zanim worker po raz pierwszy zrobi synchronizacje.
    /// </summary>
    private static readonly TimeSpan StartupGrace = TimeSpan.FromMinutes(5);

    private readonly AnalyticsSyncOrchestrator orchestrator;
    private readonly ILogger<AnalyticsSyncBackgroundService> logger;
    private readonly AnalyticsSettings settings;

    public AnalyticsSyncBackgroundService(
        AnalyticsSyncOrchestrator orchestrator,
        ILogger<AnalyticsSyncBackgroundService> logger,
        IOptions<AnalyticsSettings> settings,
        IOptions<BeasDbOptions> dbOptions)
        : base(logger, dbOptions.Value.Provider)
    {
        this.orchestrator = orchestrator;
        this.logger = logger;
        this.settings = settings.Value;
    }

    protected override string WorkName => "analytics sync";

    protected override bool ShouldRun()
    {
        // Sync runs only when both the general analytics switch and the sync switch are on.
        if (!settings.Enabled || !settings.Sync.Enabled)
        {
            logger.LogInformation("Analytics sync to the Elderix telemetry collector is disabled.");
            return false;
        }
        // An enabled but incomplete sync configuration is logged as a warning and the worker does
        // not run.
        if (!settings.Sync.IsConfigured())
        {
            logger.LogWarning("Analytics sync is enabled but CollectorUrl, TokenUrl, ClientId or ClientSecret is not configured.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// The first sync waits for the startup grace period instead of running as soon as the server
    /// starts.
    /// </summary>
    protected override TimeSpan DelayBeforeFirstRun() => StartupGrace;

    /// <summary>
    /// IntervalHours is read on every call, so with IntervalHours = 6 runs are about six hours
    /// apart.
    /// </summary>
    protected override TimeSpan DelayBetweenRuns() => TimeSpan.FromHours(settings.Sync.IntervalHours);

    protected override Task RunAsync(CancellationToken cancellationToken) => orchestrator.SyncAllTenantsAsync(cancellationToken);
}
