using System.Runtime.CompilerServices;

using BeasBusiness.Models.Analytics;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Views;

namespace ValdaVex.Workers;

/// <summary>
/// Drains the <see cref="ApiCallQueue"/> and does the analytics writes off the request path.
///
/// One singleton worker drains the whole queue. The drained calls are grouped by
/// <c>CompanyDb</c> and each group is written inside a scope pinned to that tenant: one scope
/// per distinct company - not per call.
///
/// Sits on <see cref="BackgroundService"/> rather than <see cref="PeriodicWorker"/>: it is
/// driven by the queue, not by a fixed cadence.
/// </summary>
internal sealed class ApiCallWriter : BackgroundService
{
    /// <summary>
    /// Cap on one drained pass. Bounding the drain keeps a sustained burst from monopolising
    /// one pass while the queue keeps filling in the meantime.
    /// </summary>
    private const int MaxBatchSize = 500;

    private readonly ApiCallQueue _queue;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<ApiCallWriter> _logger;

    public ApiCallWriter(
        ApiCallQueue queue,
        IServiceScopeFactory scopeFactory,
        ILogger<ApiCallWriter> logger)
    {
        _queue = queue;
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Worker API-call writer started; it writes the queued API calls as they arrive.");
        try
        {
            // WaitToReadAsync returns false only once the writer side completes the channel, which
            // ends the loop; cancellation surfaces as OperationCanceledException instead.
            while (await _queue.Reader.WaitToReadAsync(stoppingToken))
            {
                // A single wake-up drains at most MaxBatchSize calls; anything left over makes
                // WaitToReadAsync return true again at once, so a burst is written in successive
                // passes.
                await WriteAvailableAsync(stoppingToken);
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            // Host shutdown: flush what is already queued so a deploy does not throw away the
            // last instants of API-call analytics.
            await WriteAvailableAsync(CancellationToken.None);
        }
    }

    private async Task WriteAvailableAsync(CancellationToken cancellationToken)
    {
        var batch = new List<QueuedApiCall>(MaxBatchSize);
        // TryRead never waits, so the batch holds only what is already queued. An empty queue
        // gives an empty batch and no scope is created.
        while (batch.Count < MaxBatchSize && _queue.Reader.TryRead(out var queued))
        {
            batch.Add(queued);
        }

        foreach (var company in batch.GroupBy(
            c => c.CompanyDb, StringComparer.OrdinalIgnoreCase))
        {
            try
            {
                await using var scope = _scopeFactory.CreateAsyncScope();

                scope.ServiceProvider
                    .GetRequiredService<TenantProvider>()
                    .SetTenantOverride(company.Key);

                await scope.ServiceProvider
                    .GetRequiredService<IAnalyticsRepository>()
                    .RecordApiCallsAsync(company.Select(c => c.ApiCall).ToList(), cancellationToken);
            }
            catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                _logger.LogWarning(
                    exception,
                    "Failed to record {Count} API-call analytics rows for {CompanyDB}",
                    company.Count(),
                    company.Key);
            }
        }
    }
}
