/*
 * Exposes read-only MCP tools over batch and serial stock, the Beas transaction journal and batch
 * tracing. Each static tool method gets its repository and logger as parameters and hands its
 * body, with the tool's name, to McpToolExecutor.ExecuteJsonAsync, which turns the returned value
 * into the tool result. The search tools start from the repository's unfiltered query, add one
 * filter for each argument supplied, apply a fixed ordering and then page with skip and limit.
 * Problems the caller can correct are raised as McpException. The tracing tool first resolves the
 * number to exactly one starting batch before it traces.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Batch;
using BeasBusiness.Models.BatchTracing;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Serial;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Tools over stock and the Beas transaction journal: the "All Batches" /
/// "All Serial Numbers" screens (per warehouse and bin), postings of a batch
/// or a work order, and the posting log of one Beas transaction.
/// </summary>
[McpServerToolType]
public sealed class InventoryTools
{
    /// <summary>Searches the "All Batches" list, one row per batch, warehouse, bin and carrier.</summary>
    [McpServerTool(Name = "batch_stocks_search", ReadOnly = true, Idempotent = true, OpenWorld = false), Description("Searches batch stock per warehouse, bin and carrier (the 'All Batches' list): quantity, reserved quantity, status and expiry dates of each batch.")]
    [RequirePermission("batches", AccessLevel.Read)]
    public static Task<CallToolResult> SearchBatchStocksAsync(IBatchStocksRepository batchStocks, ILogger<InventoryTools> logger, [Description("Item code to match exactly.")] string? itemCode = null,
        [Description("Text contained in the batch number. Case-insensitive, matches anywhere in the text.")] string? batch = null, [Description("Warehouse code to match exactly.")] string? whsCode = null,
        [Description("Only batches that expire on or before this date (ISO 8601).")] DateTime? expiresBefore = null, [Description("Maximum rows to return (1-200, default 50).")] int? limit = null, [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "batch_stocks_search", async () =>
        {
            // Each supplied argument narrows this query in turn. A null or empty string argument
            // adds no filter at all, so an empty item code means "any item", not "items with an
            // empty code".
            var query = batchStocks.Get();

            if (!string.IsNullOrEmpty(itemCode))
            {
                query = query.Where(x => x.ItemCode == itemCode);
            }

            if (!string.IsNullOrEmpty(whsCode))
            {
                query = query.Where(x => x.WhsCode == whsCode);
            }

            // Batches without an expiry date can never match once this filter is given, because of
            // the null check below.
            if (expiresBefore.HasValue)
            {
                // The time of day is dropped, so an argument carrying 15:30 becomes midnight at
                // the start of that day. A batch that expires later on that same day only matches
                // if its ExpDate has no time part.
                var limitDate = expiresBefore.Value.Date;
                query = query.Where(x => x.ExpDate != null && x.ExpDate <= limitDate);
            }

            // This runs even when batch is null or empty. What an empty search text does is
            // decided by WhereContainsText.
            query = query.WhereContainsText(batch, x => x.DistNumber);

            // Sorting on item, batch, warehouse, bin and carrier gives the rows a repeatable
            // order. Skip-based paging relies on that order, so a page does not repeat or lose
            // rows when the caller passes NextSkip to get the next one.
            return await query
                .OrderBy(x => x.ItemCode)
                .ThenBy(x => x.DistNumber)
                .ThenBy(x => x.WhsCode)
                .ThenBy(x => x.BinCode)
                .ThenBy(x => x.Rfid)
                .ToPageAsync(skip, limit, cancellationToken);
        });

    /// <summary>Searches the "All Serial Numbers" list, one row per serial number and warehouse.</summary>
    [McpServerTool(Name = "serial_stocks_search", ReadOnly = true, Idempotent = true, OpenWorld = false), Description("Searches serial numbers in stock per warehouse (the 'All Serial Numbers' list).")]
    [RequirePermission("serial-numbers", AccessLevel.Read)]
    public static Task<CallToolResult> SearchSerialStocksAsync(ISerialStocksRepository serialStocks, ILogger<InventoryTools> logger, [Description("Item code to match exactly.")] string? itemCode = null,
        [Description("Text contained in the serial number. Case-insensitive, matches anywhere in the text.")] string? serial = null, [Description("Warehouse code to match exactly.")] string? whsCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null, [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "serial_stocks_search", async () =>
        {
            // Built like the batch search, but without an expiry filter and without bin or carrier
            // columns in the ordering.
            var query = serialStocks.Get();

            if (!string.IsNullOrEmpty(itemCode))
            {
                query = query.Where(x => x.ItemCode == itemCode);
            }

            if (!string.IsNullOrEmpty(whsCode))
            {
                query = query.Where(x => x.WhsCode == whsCode);
            }

            // This is also applied when serial is null or empty, and WhereContainsText handles
            // that case.
            query = query.WhereContainsText(serial, x => x.DistNumber);

            // Item, serial number and warehouse make up one row of this list. Ordering on all
            // three keeps the paging order stable.
            return await query
                .OrderBy(x => x.ItemCode)
                .ThenBy(x => x.DistNumber)
                .ThenBy(x => x.WhsCode)
                .ToPageAsync(skip, limit, cancellationToken);
        });

    /// <summary>One row of the Beas transaction journal. A view-model, not the entity.</summary>
    public sealed record BeasJournalSummary(
        int DocEntry,
        int? DocNum,
        string? Type,
        int? DocEntryRef,
        int? PositionId,
        int? PosId,
        int? BookingNumber,
        int? TransactionId,
        DateTime? DocDate,
        string? CurrentUser,
        string? CalculationSchema);

    /// <summary>Searches the Beas transaction journal, newest first.</summary>
    [McpServerTool(Name = "beas_journals_search", ReadOnly = true, Idempotent = true, OpenWorld = false), Description("Searches the Beas transaction journal (BEAS_JOURNAL): every Beas posting — receipts, issues, transfers, time bookings — newest first. Use beas_journals_get for the posting log of one entry.")]
    [RequirePermission("transaction-details", AccessLevel.Read)]
    public static Task<CallToolResult> SearchBeasJournalsAsync(IBeasJournalsRepository journals, ILogger<InventoryTools> logger, [Description("Transaction type code to match exactly (e.g. 'W+' receipt, 'W-' issue).")] string? type = null,
        [Description("Work order DocEntry the posting refers to.")] int? docEntryRef = null, [Description("Only postings on or after this date (ISO 8601).")] DateTime? fromDate = null, [Description("Only postings on or before this date (ISO 8601).")] DateTime? toDate = null,
        [Description("User code that posted the transaction, exact.")] string? user = null, [Description("Maximum rows to return (1-200, default 50).")] int? limit = null, [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "beas_journals_search", async () =>
        {
            // Every filter below is optional. With no arguments the whole journal is paged, newest
            // first.
            var query = journals.Get();

            if (!string.IsNullOrEmpty(type))
            {
                // Type is matched exactly, so "W+" and "w+" are different filters.
                query = query.Where(x => x.Type == type);
            }

            if (docEntryRef.HasValue)
            {
                query = query.Where(x => x.DocEntryRef == docEntryRef);
            }

            if (fromDate.HasValue)
            {
                // Dropping the time makes the lower bound inclusive from midnight, so every
                // posting on fromDate matches whatever time the argument carries.
                var from = fromDate.Value.Date;
                query = query.Where(x => x.DocDate >= from);
            }

            if (toDate.HasValue)
            {
                // The upper bound is midnight of the following day, used with "<" below. A toDate
                // given as 14:00 on some day becomes midnight after that day, so postings from
                // later that afternoon are still included.
                var to = toDate.Value.Date.AddDays(1);
                query = query.Where(x => x.DocDate < to);
            }

            if (!string.IsNullOrEmpty(user))
            {
                // The user code is compared exactly, with no case folding.
                query = query.Where(x => x.CurrentUser == user);
            }

            // The order is descending DocEntry, not DocDate, so "newest" means the most recently
            // created entry. The projection to BeasJournalSummary happens before paging, so each
            // page holds the summary records rather than the entities.
            return await McpPaging.ToPageAsync(query
                    .OrderByDescending(x => x.DocEntry)
                    .Select(x => new BeasJournalSummary(x.DocEntry, x.DocNum, x.Type, x.DocEntryRef, x.PositionId, x.PosId, x.BookingNumber, x.TransactionId, x.DocDate, x.CurrentUser, x.CalculationSchema)),
                skip, limit, cancellationToken);
        });

    /// <summary>Gets one Beas journal entry.</summary>
    [McpServerTool(Name = "beas_journals_get", ReadOnly = true, Idempotent = true, OpenWorld = false), Description("Gets one Beas journal entry by DocEntry, with its parsed posting log (documents, quantities, warehouses and values the transaction produced).")]
    [RequirePermission("transaction-details", AccessLevel.Read)]
    public static Task<CallToolResult> GetBeasJournalAsync(IBeasJournalsRepository journals, ILogger<InventoryTools> logger, [Description("Journal DocEntry.")] int docEntry, CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "beas_journals_get", async () => await journals.GetByKeyAsync(docEntry) ?? throw new McpException($"Journal entry {docEntry} was not found."));

    /// <summary>More than one batch or serial with the number was found.</summary>
    public sealed record BatchTraceCandidates(string Message, IReadOnlyList<BatchTraceStartDto> Candidates);

    /// <summary>Traces a batch or serial number through production, upstream or downstream.</summary>
    [McpServerTool(Name = "batch_trace", ReadOnly = true, Idempotent = true, OpenWorld = false), Description("Traces a batch or serial number through production. direction 'madeFrom' lists what went into it (components, recursively); 'usedIn' lists what it went into, plus the delivery notes that shipped it. When the number exists for several items and itemCode is omitted, the candidates are returned instead so you can call again with one itemCode.")]
    [RequirePermission("batch-tracing", AccessLevel.Read)]
    public static Task<CallToolResult> TraceBatchAsync(IBatchTracingRepository batchTracing, ILogger<InventoryTools> logger, [Description("The batch or serial number.")] string distNumber, [Description("Item code of the batch. Optional when the number is unique.")] string? itemCode = null,
        [Description("'madeFrom' (default) or 'usedIn'.")] string direction = "madeFrom", [Description("'all' (default) follows allocation rows and work order postings, 'direct' allocation rows only, 'indirect' work order postings only.")] string area = "all", CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync<object>(logger, "batch_trace", async () =>
        {
            // Both string arguments are checked before any repository call, so a bad value fails
            // without running a query.
            if (direction is not ("madeFrom" or "usedIn"))
            {
                throw new McpException("direction must be 'madeFrom' or 'usedIn'.");
            }

            if (area is not ("all" or "direct" or "indirect"))
            {
                throw new McpException("area must be 'all', 'direct' or 'indirect'.");
            }

            // itemCode may be null here. In that case every item that has this batch or serial
            // number can come back as a candidate.
            var candidates = await batchTracing.FindStartCandidatesAsync(itemCode, distNumber, cancellationToken);

            if (candidates.Count == 0)
            {
                // The message names the item only when the caller gave one. For example, "No batch
                // or serial number 'X' was found for item A."
                throw new McpException("No batch or serial number '" + distNumber + "' was found" + (string.IsNullOrEmpty(itemCode) ? "." : " for item " + itemCode + "."));
            }

            // With more than one match the tool cannot pick a starting point by itself.
            if (candidates.Count > 1)
            {
                // An item code was already given and still matches several numbers. Calling again
                // cannot narrow this down, so it ends in an error instead of returning candidates.
                if (!string.IsNullOrEmpty(itemCode))
                {
                    throw new McpException($"'{distNumber}' matches {candidates.Count} batch or serial numbers of " +
                        $"item {itemCode}; trace it from the Batch Tracing screen.");
                }

                // This is returned as a normal result, not as an error. The executor is called
                // with object so the method can return either this record or the trace.
                return new BatchTraceCandidates("The number exists for several items. Call batch_trace again with one itemCode.", candidates);
            }

            // From here on there is exactly one candidate.
            var start = candidates[0];

            // The request takes ItemCode, SysNumber and DistNumber from the candidate, not from
            // the arguments. That fills in the item when the caller left it out and adds the
            // SysNumber, which the caller never supplies.
            return await batchTracing.TraceAsync(new BatchTraceRequestDto
            {
                ItemCode = start.ItemCode,
                SysNumber = start.SysNumber,
                DistNumber = start.DistNumber,
                Direction = direction,
                Area = area
            }, cancellationToken);
        });

    /// <summary>The documents that posted one batch or serial number, plus its history.</summary>
    [McpServerTool(Name = "batch_documents_list", ReadOnly = true, Idempotent = true, OpenWorld = false), Description("Lists the documents that posted one batch or serial number, in posting order, followed by its QC orders and its Beas bin transfers (the batch's history).")]
    [RequirePermission("batch-tracing", AccessLevel.Read)]
    public static Task<CallToolResult> ListBatchDocumentsAsync(IBatchTracingRepository batchTracing, ILogger<InventoryTools> logger, [Description("Item code of the batch.")] string itemCode,
        [Description("The batch or serial number.")] string distNumber, [Description("True when the number is a serial number (default false).")] bool isSerial = false, [Description("Maximum rows to return (1-200, default 50).")] int? limit = null, [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "batch_documents_list", async () =>
        {
            // The full document list comes back from the repository in one call. Skip and limit do
            // not reduce how much is read.
            var all = await batchTracing.GetDocumentsAsync(itemCode, null, distNumber, isSerial, cancellationToken);

            // Paging happens in memory on the materialized list, using the same skip and limit
            // arguments as the query-based searches.
            return McpPaging.ToPage(all.ToList(), skip, limit);
        });
}
