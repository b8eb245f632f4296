/*
 * Runs the all-tenant analytics aggregation once a day at a configured local hour, on top of the
 * PeriodicWorker loop. Both the first delay and each later delay come from TimeUntilNextRun, so
 * every wait is measured from the current clock to the next target hour. ShouldRun gates the work
 * on the Enabled setting, and a failed run is retried after one hour.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Services.Implementations.Views.Analytics;
using Microsoft.Extensions.Options;

namespace ValdaVex.Workers;

/// <summary>
/// Nocne zadanie analityki — agreguje wszystkie tenanty po zamknięciu dnia.
///
/// Wykonuje się raz dziennie o <c>AnalyticsSettings.DailyAggregationHour</c>
/// (lokalnego czasu). Nie działa, gdy analityka jest wyłączona (<c>ShouldRun</c>).
///
/// Agregacja wszystkich tenantów odbywa się w orchestratorze.
/// </summary>
internal class AnalyticsDailyAggregationService : PeriodicWorker
{
    private readonly AnalyticsAggregationOrchestrator orchestrator;
    private readonly ILogger<AnalyticsDailyAggregationService> logger;
    private readonly AnalyticsSettings settings;

    public AnalyticsDailyAggregationService(
        AnalyticsAggregationOrchestrator orchestrator,
        ILogger<AnalyticsDailyAggregationService> logger,
        IOptions<AnalyticsSettings> settings,
        IOptions<BeasDbOptions> dbOptions)
        : base(logger, dbOptions.Value.Provider)
    {
        this.orchestrator = orchestrator;
        this.logger = logger;
        this.settings = settings.Value;
    }

    protected override string WorkName => "analytics daily aggregation";

    protected override TimeSpan RetryAfterFailure => TimeSpan.FromHours(1);

    protected override bool ShouldRun()
    {
        if (!settings.Enabled)
        {
            logger.LogInformation("Analytics daily aggregation is disabled.");
            return false;
        }
        return true;
    }

    protected override TimeSpan DelayBeforeFirstRun() => TimeUntilNextRun();

    protected override TimeSpan DelayBetweenRuns() => TimeUntilNextRun();

    protected override Task RunAsync(CancellationToken cancellationToken)
        => orchestrator.AggregateAllTenantsAsync(cancellationToken);

    private TimeSpan TimeUntilNextRun()
    {
        // Uses DateTime.Now, so the configured hour is read in the server's local time zone.
        DateTime now = DateTime.Now;
        // Starts from today at the target hour and adds days until the target lies strictly in the
        // future. For example, with hour 2 at 14:30 the target becomes tomorrow 02:00, a delay of
        // 11.5 hours. At exactly 02:00 the <= comparison also pushes the target to tomorrow.
        DateTime target = now.Date.AddHours(settings.DailyAggregationHour);
        while (target <= now) target = target.AddDays(1);
        TimeSpan delay = target - now;
        logger.LogInformation(
            "Analytics daily aggregation scheduled in {Hours:F1} hours.",
            delay.TotalHours);
        return delay;
    }
}
