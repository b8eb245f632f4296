/*
 * Serves the batch tracing view through three entry points that share only the database context.
 * FindStartCandidatesAsync lists the batch and serial instances a number identifies; if the given
 * item yields nothing, it searches the number across all items. TraceAsync loads the walk limits,
 * builds a root node and runs a BatchTraceWalk breadth-first in the requested direction and area.
 * It then passes the nodes and the walk's truncation flag to BatchTraceNodeDetails.
 * GetDocumentsAsync delegates to BatchTraceDocuments. Each call builds its own helper objects.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BatchTracing;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

/// <summary>
/// The batch tracing view: find the instances a batch number identifies → trace their routes
/// one stepwise node at a time → read the documents behind each node.
/// </summary>
public partial class BatchTracingService(
    BeasDbContext beasContext,
    ISystemSettingsRepository settings)
    : IBatchTracingRepository
{
    /// <summary>
    /// The cap covers batch and serial candidates together, and batch rows fill it first.
    /// </summary>
    private const int MaxStartCandidates = 100;

    /// <inheritdoc />
    public async Task<IReadOnlyList<BatchTraceStartDto>> FindStartCandidatesAsync(
        string itemCode,
        string distNumber,
        CancellationToken ct = default)
    {
        // A number that is blank after trimming returns an empty list without querying.
        var number = distNumber.Trim();
        if (number.Length == 0)
            return [];

        // A blank item means any item.
        var item = string.IsNullOrWhiteSpace(itemCode) ? null : itemCode.Trim();

        var candidates = await CandidatesAsync(item, number, ct);
        // The fallback runs only when an item was given. For example, item "A" with no hits
        // searches every item, while no item and no hits returns empty.
        if (candidates.Count > 0 || item is null)
            return candidates;

        // Nothing under the given item: search the number across all items.
        return await CandidatesAsync(null, number, ct);
    }

    /// <inheritdoc />
    public async Task<BatchTraceResultDto> TraceAsync(BatchTraceRequestDto request, CancellationToken ct = default)
    {
        // Passing a null user reads the system-wide values, and From supplies defaults for missing
        // or invalid ones.
        var limits = BatchTraceSettings.From(
            await settings.GetMapAsync(BatchTraceSettings.VariableIds, user: null));

        // A SysNumber of zero or less becomes null, which makes the root a standing order with no
        // log positions to follow.
        var root = TraceNode.Root(
            request.ItemCode.Trim(),
            request.DistNumber.Trim(),
            request.SysNumber > 0 ? request.SysNumber : null);

        // The walk keeps its nodes, visited set and Truncated flag, so each trace needs a fresh
        // instance. Truncated is read only after RunAsync finishes.
        var walk = new BatchTraceWalk(new BatchTraceLinks(beasContext, request.Direction, request.Area), limits);
        var nodes = await walk.RunAsync(root, ct);

        return await new BatchTraceNodeDetails(beasContext).BuildAsync(nodes, walk.Truncated, limits, ct);
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<BatchTraceDocumentDto>> GetDocumentsAsync(
        string itemCode,
        int? sysNumber,
        string distNumber,
        bool isSerial,
        CancellationToken ct = default) =>
        new BatchTraceDocuments(beasContext).ListAsync(itemCode.Trim(), sysNumber, distNumber.Trim(), isSerial, ct);

    private static bool ComparesCaseSensitively(BeasDbContext context) =>
        SapWorkOrderLink.UsesHanaNames(context.Database.ProviderName);

    /// <summary>The batch instances the given number identifies, then the serial ones up to the limit.</summary>
    private async Task<List<BatchTraceStartDto>> CandidatesAsync(string? itemCode, string number, CancellationToken ct)
    {
        var batch = await BatchCandidatesQuery(beasContext, itemCode, number)
            .Take(MaxStartCandidates)
            .ToListAsync(ct);

        // If the batch rows alone reach the cap, serial rows are not queried.
        if (batch.Count >= MaxStartCandidates)
            return batch;

        // Only the remaining room is requested: 30 batch rows leave space for up to 70 serial
        // ones.
        var serial = await SerialCandidatesQuery(beasContext, itemCode, number)
            .Take(MaxStartCandidates - batch.Count)
            .ToListAsync(ct);

        foreach (var candidate in serial)
            candidate.IsSerial = true;

        // Batch candidates come first, followed by serial candidates.
        var candidates = batch.ToList();
        candidates.AddRange(serial);
        return candidates;
    }
}
