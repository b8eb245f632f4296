/*
 * Implements state-changing operations on one work order position, identified by document entry
 * and line number, plus private helpers for setup lookups, line numbering and project task
 * resolution. Close and reopen run bulk ExecuteUpdateAsync statements on the position, its
 * materials, routings and linked reservations, then write a change-log entry, all inside one
 * database transaction when the provider is relational. WIP clearing, assembly-quantity refresh
 * and printing instead call the legacy OData service with a GET request and turn failures into
 * operation exceptions that carry an HTTP status. Each public method first calls EnsureExistsAsync
 * and ends by returning ReadPositionAsync for the same position.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Project;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    /// <summary>
    /// Closing marks the position and all its material and routing rows closed, and switches its
    /// work-order-linked reservations from type "P" to "A".
    /// </summary>
    public async Task<WorkOrderPositionDto> CloseAsync(int docEntry, int lineNumber, string currentUser, CancellationToken ct = default)
    {
        await EnsureExistsAsync(docEntry, lineNumber);

        // Re-closing an already-closed position is a no-op: leave the original
        // ClosedDate/ClosedUser untouched (they record when and by whom it first
        // closed) and do not write a duplicate ChangeLog entry.
        var alreadyClosed = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .Select(x => x.Closed)
            .FirstAsync(ct);

        if (alreadyClosed)
            return await ReadPositionAsync(docEntry, lineNumber);

        // A closed work order position must no longer hold inventory: close the
        // position, everything under it and their reservations together.
        var tx = beasContext.Database.IsRelational() ? await beasContext.Database.BeginTransactionAsync(ct) : null;
        // For a non-relational provider tx is null, so the steps below are not grouped in a
        // transaction.
        try
        {
            // Local time, taken once and stored as ClosedDate.
            var now = DateTime.Now;

            // ExecuteUpdateAsync issues a direct UPDATE and bypasses the change tracker, so no
            // SaveChanges is needed and any already-tracked entity keeps its old values.
            await beasContext.WorkOrdersPositions
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .ExecuteUpdateAsync(s => s
                    .SetProperty(x => x.Closed, true)
                    .SetProperty(x => x.ClosedDate, now)
                    .SetProperty(x => x.ClosedUser, currentUser), ct);

            // Material and routing rows are matched by the same DocEntry/LineNumber pair as the
            // position, so only children of this line are closed.
            await beasContext.WorkOrderMaterials
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, true), ct);

            await beasContext.WorkOrderRoutings
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, true), ct);

            // Only reservations of type "P" linked through ReservationWorkOrderBaseType to this
            // exact position change; links of other types with the same numbers are left alone.
            await beasContext.Reservations
                .Where(x => x.ReservationType == "P"
                            && x.LinkType == ReservationWorkOrderBaseType
                            && x.LinkDocEntry == docEntry && x.LinkLineNum == lineNumber)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.ReservationType, "A"), ct);

            // The entry is written before the commit, inside the same try block.
            await changeLog.WriteInfoAsync(
                WorkOrderPositionChangeLog.Closed(docEntry, lineNumber, currentUser, ChangeLogOrigin), ct);

            // If any step above throws, the commit is skipped and disposing the uncommitted
            // transaction in finally rolls back every update.
            if (tx is not null)
                await tx.CommitAsync(ct);

            return await ReadPositionAsync(docEntry, lineNumber);
        }
        finally
        {
            // Disposal runs on success and failure alike; after a commit it only releases the
            // transaction.
            if (tx is not null)
                await tx.DisposeAsync();
        }
    }

    /// <summary>
    /// Unlike CloseAsync there is no check of the current Closed state, so calling this on an open
    /// position still clears the closing fields, updates reservations and writes a Reopened entry.
    /// </summary>
    public async Task<WorkOrderPositionDto> ReopenAsync(int docEntry, int lineNumber, bool resetBomAndRouting, string currentUser, CancellationToken ct = default)
    {
        await EnsureExistsAsync(docEntry, lineNumber);

        // Reopening a position and reopening the whole order are kept in step: the
        // order header would otherwise stay closed and refuse further changes.
        var tx = beasContext.Database.IsRelational() ? await beasContext.Database.BeginTransactionAsync(ct) : null;
        try
        {
            // ClosedDate and ClosedUser are set to typed nulls so SetProperty binds them to the
            // nullable properties.
            await beasContext.WorkOrdersPositions
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, false).SetProperty(x => x.ClosedDate, (DateTime?)null).SetProperty(x => x.ClosedUser, (string?)null), ct);

            // The header is matched by DocEntry alone, and only its Closed and ClosedDate are
            // reset.
            await beasContext.WorkOrders
                .Where(x => x.DocEntry == docEntry)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, false).SetProperty(x => x.ClosedDate, (DateTime?)null), ct);

            // Without resetBomAndRouting, materials and routings stay closed and StartDate keeps
            // its value; only the position, header and reservations reopen.
            if (resetBomAndRouting)
            {
                await beasContext.WorkOrderMaterials
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, false), ct);

                await beasContext.WorkOrderRoutings
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, false), ct);

                // Clearing StartDate is part of the reset, so a position reopened with the flag
                // has no start date until one is set again.
                await beasContext.WorkOrdersPositions
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ExecuteUpdateAsync(s => s.SetProperty(x => x.StartDate, (DateTime?)null), ct);
            }

            // Reservations restored by reopening (back to Planned).
            await beasContext.Reservations
                .Where(x => x.ReservationType == "A"
                            && x.LinkType == ReservationWorkOrderBaseType
                            && x.LinkDocEntry == docEntry && x.LinkLineNum == lineNumber)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.ReservationType, "P"), ct);

            await changeLog.WriteInfoAsync(
                WorkOrderPositionChangeLog.Reopened(docEntry, lineNumber, currentUser, ChangeLogOrigin), ct);

            if (tx is not null)
                await tx.CommitAsync(ct);

            return await ReadPositionAsync(docEntry, lineNumber);
        }
        finally
        {
            if (tx is not null)
                await tx.DisposeAsync();
        }
    }

    /// <summary>
    /// Refused with 409 on a closed position; otherwise the legacy WipClear function does the work
    /// and the position is read back afterwards.
    /// </summary>
    public async Task<WorkOrderPositionDto> ClearWipAccountAsync(int docEntry, int lineNumber, CancellationToken ct = default)
    {
        await EnsureExistsAsync(docEntry, lineNumber);

        var alreadyClosed = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .Select(x => x.Closed)
            .FirstAsync(ct);

        if (alreadyClosed)
            throw new RenrizaOperationException("The WIP account cannot be cleared on a closed work order position.", StatusCodes.Status409Conflict);

        var path = $"/odata4/v1/WorkorderPos/WipClear({docEntry},{lineNumber})";
        var response = await legacyApiClient.GetAsync(path, ct);
        var body = await response.Content.ReadAsStringAsync(ct);

        // An HTTP error is raised with the message extracted from the body, or the raw body when
        // none is found, and the legacy response's own status code.
        if (!response.IsSuccessStatusCode)
        {
            var errorMessage = LegacyFunctionResponse.ExtractErrorMessage(body) ?? body;
            throw new RenrizaOperationException($"RENRIZA Error: {errorMessage}", (int)response.StatusCode);
        }

        // A success status can still carry a failure in the body; that case is reported as 502.
        if (LegacyFunctionResponse.IsFailure(body))
            throw new RenrizaOperationException("The legacy service could not clear the WIP account. Check the item's account determination.", StatusCodes.Status502BadGateway);

        // The position is read back after the call so the DTO shows what the legacy function
        // changed.
        return await ReadPositionAsync(docEntry, lineNumber);
    }

    /// <summary>
    /// Same flow as ClearWipAccountAsync against the RefreshQuantity function: 409 on a closed
    /// position, status passthrough on HTTP errors, 502 when the body reports failure.
    /// </summary>
    public async Task<WorkOrderPositionDto> RefreshAssemblyQuantityAsync(int docEntry, int lineNumber, CancellationToken ct = default)
    {
        await EnsureExistsAsync(docEntry, lineNumber);

        var alreadyClosed = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .Select(x => x.Closed)
            .FirstAsync(ct);

        if (alreadyClosed)
            throw new RenrizaOperationException("Assembly quantities cannot be updated on a closed work order position.", StatusCodes.Status409Conflict);

        var path = $"/odata4/v1/WorkorderPos/RefreshQuantity({docEntry},{lineNumber})";
        var response = await legacyApiClient.GetAsync(path, ct);
        var body = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
        {
            var errorMessage = LegacyFunctionResponse.ExtractErrorMessage(body) ?? body;
            throw new RenrizaOperationException($"RENRIZA Error: {errorMessage}", (int)response.StatusCode);
        }

        if (LegacyFunctionResponse.IsFailure(body))
            throw new RenrizaOperationException("The legacy service could not update the assembly quantities.", StatusCodes.Status502BadGateway);

        return await ReadPositionAsync(docEntry, lineNumber);
    }

    /// <summary>
    /// No closed-state check here, so closed positions can still be printed.
    /// </summary>
    public async Task<WorkOrderPositionDto> PrintAsync(int docEntry, int lineNumber, string outputType, string printer, bool setPrintFlag, CancellationToken ct = default)
    {
        await EnsureExistsAsync(docEntry, lineNumber);

        // outputType and printer go through ODataStringLiteral; setPrintFlag is written as
        // lowercase true/false rather than bool.ToString's True/False.
        var path = $"/odata4/v1/WorkorderPos/Print({docEntry},{lineNumber},{ODataStringLiteral(outputType)},{ODataStringLiteral(printer)},{(setPrintFlag ? "true" : "false")})";
        var response = await legacyApiClient.GetAsync(path, ct);
        var body = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
        {
            var errorMessage = LegacyFunctionResponse.ExtractErrorMessage(body) ?? body;
            throw new RenrizaOperationException($"RENRIZA Error: {errorMessage}", (int)response.StatusCode);
        }

        if (LegacyFunctionResponse.IsFailure(body))
            throw new RenrizaOperationException("The legacy service could not print the work order position. Check that a print layout is assigned.", StatusCodes.Status502BadGateway);

        return await ReadPositionAsync(docEntry, lineNumber);
    }

    /// <summary>
    /// Null becomes '', single quotes are doubled as OData string literals require, then the text
    /// is percent-encoded for the URL path, so "Main Printer" becomes 'Main%20Printer'.
    /// </summary>
    private static string ODataStringLiteral(string value)
        => $"'{Uri.EscapeDataString((value ?? string.Empty).Replace("'", "''"))}'";

    /// <summary>
    /// Returns the Value of the first setup row whose trimmed VariableId equals variableId and
    /// whose User is blank after trimming, or null if none matches; the Trim calls are part of the
    /// query, so padded stored values still match.
    /// </summary>
    private Task<string?> ReadCompanySetupAsync(string variableId, CancellationToken ct)
        => beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(s => s.VariableId.Trim() == variableId && s.User.Trim() == "")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct);

    // New line numbers are the configured step above the highest existing one.
    private async Task<int> NextLineNumberAsync(int docEntry, CancellationToken ct = default)
    {
        // A step that is missing, blank or not a positive number falls back to the
        // default below.
        var setupValue = await ReadCompanySetupAsync("auftr_pos_schritt", ct);
        // A setup value of " 10 " gives step 10; with a highest line of 30 the next number is then
        // 40.
        var step = int.TryParse(setupValue?.Trim(), out var parsed) && parsed > 0
            ? parsed : FallbackLineNumberStep;

        // Casting to int? lets MaxAsync return null for an order without positions instead of
        // throwing, and ?? 0 then makes the first line number equal the step.
        var highest = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(x => x.DocEntry == docEntry)
            .MaxAsync(x => (int?)x.LineNumber, ct) ?? 0;

        return highest + step;
    }

    /// <summary>
    /// A blank or whitespace task returns null without a query; otherwise the Prjuid of the first
    /// matching project/task row is returned, or Prjuid's default value when none matches.
    /// </summary>
    private async Task<int?> ResolveProjectTaskUidAsync(string project, string projectTask)
    {
        if (string.IsNullOrWhiteSpace(projectTask))
            return null;

        return await beasContext.ProjectTasks
            .AsNoTracking()
            .Where(l => l.PrjCode == project && l.Task == projectTask)
            .Select(l => l.Prjuid)
            .FirstOrDefaultAsync();
    }
}
