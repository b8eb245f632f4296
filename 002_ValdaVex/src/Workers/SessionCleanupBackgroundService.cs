using BeasBusiness.Data;
using BeasBusiness.Models.Session;
using BeasBusiness.Services.Implementations.Entities.Sessions;

using Microsoft.Extensions.Options;

namespace ValdaVex.Workers;

/// <summary>
/// Expires stale sessions and cleans up per-tenant session artefacts on a fixed
/// cadence, across every tenant the host serves.
/// </summary>
/// <remarks>
/// The per-tenant work lives in
/// <see cref="SessionCleanupOrchestrator.CleanupAllTenantsAsync"/>. This class only decides
/// WHEN, on the shared <see cref="PeriodicWorker"/> cadence machinery.
/// </remarks>
internal class SessionCleanupBackgroundService : PeriodicWorker
{
    private readonly SessionCleanupOrchestrator orchestrator;
    private readonly TimeSpan interval;

    public SessionCleanupBackgroundService(
        SessionCleanupOrchestrator orchestrator,
        ILogger<SessionCleanupBackgroundService> logger,
        IOptions<SessionSettings> sessionSettings,
        IOptions<BeasDbOptions> dbOptions)
        : base(logger, dbOptions.Value.Provider)
    {
        this.orchestrator = orchestrator;
        // CleanupExpiredSessionsHours is converted as whole hours, so 6 gives a 6-hour interval.
        // Zero makes the loop run without pause.
        interval = TimeSpan.FromHours(sessionSettings.Value.CleanupExpiredSessionsHours);
    }

    protected override string WorkName => "session cleanup";

    protected override bool ShouldRun()
    {
        // Cleanup cannot be switched off; a value of 0 hours does not disable it.
        return true;
    }

    protected override TimeSpan DelayBeforeFirstRun()
    {
        // The first run waits a full interval as well, so an app restarted often may not reach a
        // cleanup.
        return interval;
    }

    protected override TimeSpan DelayBetweenRuns()
    {
        return interval;
    }

    protected override Task RunAsync(CancellationToken cancellationToken)
    {
        return orchestrator.CleanupAllTenantsAsync(cancellationToken);
    }
}
