using BeasBusiness.Data;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Others.Webhooks;

using Microsoft.Extensions.Options;

namespace ValdaVex.Workers;

/// <summary>
/// Drains the outbound-webhook queue on a fixed cadence, delivering and retrying every
/// tenant's WEBHOOK_MESSAGES.
/// </summary>
/// <remarks>
/// Shares <see cref="PeriodicWorker"/>'s cadence machinery with the session cleanup; when the
/// feature is off, <see cref="ShouldRun"/> returns <c>false</c> and the dispatcher does nothing.
/// </remarks>
internal class WebhookDispatcherBackgroundService : PeriodicWorker
{
    /// <summary>
    /// Dispatch waits 30 s after start before the first delivery pass.
    /// </summary>
    private static readonly TimeSpan StartupGrace = TimeSpan.FromSeconds(30);

    private readonly WebhookDispatchOrchestrator orchestrator;
    private readonly ILogger<WebhookDispatcherBackgroundService> logger;
    private readonly WebhookSettings settings;

    public WebhookDispatcherBackgroundService(
        WebhookDispatchOrchestrator orchestrator,
        ILogger<WebhookDispatcherBackgroundService> logger,
        IOptions<WebhookSettings> settings,
        IOptions<BeasDbOptions> dbOptions)
        : base(logger, dbOptions.Value.Provider)
    {
        this.orchestrator = orchestrator;
        this.logger = logger;
        this.settings = settings.Value;
    }

    protected override string WorkName => "webhook dispatch";

    protected override bool ShouldRun()
    {
        if (settings.Enabled)
        {
            return true;
        }

        // This is logged once at startup; to turn dispatch on after that, the host has to be
        // restarted.
        logger.LogInformation("Webhook dispatching is disabled.");
        return false;
    }

    protected override TimeSpan DelayBeforeFirstRun()
    {
        return StartupGrace;
    }

    protected override TimeSpan DelayBetweenRuns()
    {
        // PollIntervalSeconds is read again each cycle from the options snapshot taken in the
        // constructor; a value of 0 means polling without pause.
        return TimeSpan.FromSeconds(settings.PollIntervalSeconds);
    }

    protected override Task RunAsync(CancellationToken cancellationToken)
    {
        return orchestrator.DispatchAllTenantsAsync(cancellationToken);
    }
}
