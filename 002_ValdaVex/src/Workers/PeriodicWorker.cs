using BeasBusiness.Others.Shared.Hana;

using Microsoft.Extensions.Options;

namespace ValdaVex.Workers;

/// <summary>
/// Shared skeleton for the periodic, tenant-aware background jobs: start-up gating, an
/// optional first-run delay, the run-then-sleep loop and per-cycle error logging.
/// </summary>
internal abstract class PeriodicWorker : BackgroundService
{
    private readonly ILogger logger;
    private readonly string dbProvider;

    protected PeriodicWorker(
        ILogger logger,
        string dbProvider)
    {
        this.logger = logger;
        this.dbProvider = dbProvider;
    }

    /// <summary>Name used in log messages (e.g. "session cleanup").</summary>
    protected abstract string WorkName { get; }

    /// <summary>Returns <c>false</c> to skip the worker entirely (for example when the feature is disabled).</summary>
    protected abstract bool ShouldRun();

    /// <summary>Initial delay before the first iteration - use it to let the app warm up.</summary>
    /// <returns>Zero to start immediately.</returns>
    protected abstract TimeSpan DelayBeforeFirstRun();

    /// <summary>Sleep between iterations, measured from the end of one iteration.</summary>
    protected abstract TimeSpan DelayBetweenRuns();

    /// <summary>The actual work for a single iteration.</summary>
    protected abstract Task RunAsync(CancellationToken cancellationToken);

    /// <summary>
    /// How long to wait before retrying after an iteration failed. Zero (the default) just
    /// waits <see cref="DelayBetweenRuns"/>, so a job that fails against an unavailable
    /// dependency is retried on its ordinary cadence.
    /// </summary>
    /// <remarks>
    /// Override for workers whose work runs against a dependency that may be down for a while,
    /// so that a failing iteration is not retried, and logged, more often than useful.
    /// </remarks>
    protected virtual TimeSpan RetryAfterFailure => TimeSpan.Zero;

    protected sealed override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Returning here ends the worker for the life of the host; ShouldRun is never asked again.
        if (!ShouldRun())
        {
            return;
        }

        logger.LogInformation("Worker {WorkName} started; first run in {Delay}.", WorkName, DelayBeforeFirstRun());

        // A delay cut short by shutdown returns false, and the worker stops before its first
        // iteration.
        if (!await ShutdownSafeDelay.WaitAsync(DelayBeforeFirstRun(), stoppingToken))
        {
            return;
        }

        // The first-run delay is never applied again. From here on every wait, after success or
        // failure, uses DelayBetweenRuns or RetryAfterFailure.
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                //every iteration of a long-running loop runs under a fresh per-command deadline
                //instead of sharing the application's HTTP request timeout, which a healthy but slow
                //query across many tenants could blow through and log as a failed iteration
                await RunAsync(HanaCancellation.ForCommand(dbProvider, stoppingToken));
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                return;
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error during {WorkName}.", WorkName);

                //a transient failure (host shutting down, dependency unavailable) must not abort
                //the service - this loop is now the outer safety net and ExecuteAsync owns its lifetime
                var retryAfter = RetryAfterFailure > TimeSpan.Zero ? RetryAfterFailure : DelayBetweenRuns();
                if (!await ShutdownSafeDelay.WaitAsync(retryAfter, stoppingToken))
                {
                    return;
                }

                // continue skips the normal post-success delay, so exactly one wait follows each
                // failure.
                continue;
            }

            if (!await ShutdownSafeDelay.WaitAsync(DelayBetweenRuns(), stoppingToken))
            {
                return;
            }
        }
    }
}

/// <summary>
/// Waits out a delay while treating host shutdown as an ordinary stop.
/// </summary>
/// <remarks>
/// Host shutdown cancels the very token the sleep observes. The resulting
/// <see cref="OperationCanceledException"/> is absorbed and reported as <c>false</c>, so the
/// caller can simply return from <see cref="BackgroundService.ExecuteAsync"/> instead of ending
/// as a faulted worker task.
/// </remarks>
internal static class ShutdownSafeDelay
{
    /// <summary>Returns <c>false</c> when the delay was interrupted by shutdown, <c>true</c> when it completed normally.</summary>
    internal static async Task<bool> WaitAsync(TimeSpan delay, CancellationToken stoppingToken)
    {
        try
        {
            // Task.Delay throws on negative spans other than -1 ms, so negatives are clamped to
            // zero. A negative interval from configuration therefore gives a tight loop, not a
            // crash.
            await Task.Delay(delay < TimeSpan.Zero ? TimeSpan.Zero : delay, stoppingToken);
            return true;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
    }
}
