/*
 * Provides the reopen, Clear WIP Account, assembly quantity refresh and print operations on a work
 * order position, plus the rule that closes a work order once its last position is closed. Every
 * public operation first checks that the position exists and ends by reading the position back, so
 * callers get its state after the change. Reopen writes through bulk updates inside one
 * transaction when the provider is relational. Clear WIP Account runs every database and setup
 * check before it calls the legacy service, then compares the position's journal before and after
 * that call to decide whether anything was posted. Print also calls the legacy service and turns
 * its error answers into operation exceptions.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

/// <summary>
/// Manages work order positions (BESTAWUPO / BESTAWUPOE).
/// </summary>
public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    /// <summary>
    /// Unless the company setup switch <see cref="CloseWorkOrderWithLastPositionSetting"/> is 'N' (case-insensitive),
    /// closes the work order header once all of its positions are closed and the header is not closed yet,
    /// stamping the close timestamp, and closes the material and routing lines of the work order.
    /// Returns true when the work order header was closed here.
    /// </summary>
    private async Task<bool> CloseWorkOrderWithItsLastPositionAsync(int docEntry,
                                                                    DateTime closedAt,
                                                                    CancellationToken ct)
    {
        // A null, empty or any value other than 'N' keeps the rule on, so the method only returns
        // early when the setting is explicitly off.
        if (!ClosesWorkOrderWithItsLastPosition(await ReadCompanySetupAsync(CloseWorkOrderWithLastPositionSetting, ct)))
        {
            return false;
        }

        // All Closed flags of the work order's positions are loaded and searched for an open one.
        // With no positions at all, the list has no false entry, so the method goes on to close
        // the header.
        if ((await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(x => x.DocEntry == docEntry)
                .Select(x => x.Closed)
                .ToListAsync(ct)).Contains(false))
        {
            return false;
        }

        // A missing header also reads as false here, because FirstOrDefaultAsync returns the
        // default bool. The update below then matches no row, and the method returns false.
        if (await beasContext.WorkOrders.AsNoTracking()
                .Where(x => x.DocEntry == docEntry)
                .Select(x => x.Closed)
                .FirstOrDefaultAsync(ct))
        {
            return false;
        }

        // ExecuteUpdateAsync writes straight to the database and bypasses the change tracker, so
        // the new state is not seen by any entity already loaded in this context.
        var headersClosed = await beasContext.WorkOrders
            .Where(x => x.DocEntry == docEntry)
            .ExecuteUpdateAsync(s => s
                .SetProperty(x => x.Closed, true)
                .SetProperty(x => x.ClosedDate, (DateTime?)closedAt), ct);

        // Materials and routings are closed for every line of the work order, not just for one
        // position, because this only runs once all positions are closed.
        await beasContext.WorkOrderMaterials
            .Where(x => x.DocEntry == docEntry)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, true), ct);

        await beasContext.WorkOrderRoutings
            .Where(x => x.DocEntry == docEntry)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, true), ct);

        // The count of updated header rows decides the result, so a header that vanished between
        // the checks and the update yields false.
        return headersClosed > 0;
    }

    /// <summary>
    /// Examples: null, "" and "Y" give true; " n " is trimmed and compared case-insensitively, so
    /// it gives false.
    /// </summary>
    internal static bool ClosesWorkOrderWithItsLastPosition(string? setting) =>
        !string.Equals(setting?.Trim(), "N", StringComparison.OrdinalIgnoreCase);

    public async Task<WorkOrderPositionDto> ReopenAsync(int docEntry,
                                                        int lineNumber,
                                                        bool resetBomAndRouting,
                                                        string? currentUser,
                                                        CancellationToken ct = default)
    {
        // Missing positions are rejected before the transaction is opened, so no transaction is
        // started for nothing.
        await EnsureExistsAsync(docEntry, lineNumber);

        // Providers that are not relational get no transaction. The updates then apply one by one,
        // with no rollback if a later step fails.
        var tx = beasContext.Database.IsRelational() ? await beasContext.Database.BeginTransactionAsync(ct) : null;

        try
        {
            // Atomic update - Mass-update limited to the target work order position (composite PK)
            await beasContext.WorkOrdersPositions
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .ExecuteUpdateAsync(set => set.SetProperty(x => x.Closed, false).SetProperty(x => x.ClosedDate, (DateTime?)null).SetProperty(x => x.ClosedUser, (string?)null), ct);

            // The header reopen runs on the same context and so joins the same transaction. Its
            // result only decides whether the webhook is sent.
            var headerReopened = await WorkOrdersService.ReopenHeaderAsync(beasContext, docEntry, ct);

            // Without this flag, the position's materials and routing keep their closed state, and
            // only the position, the header and the reservations are reopened.
            if (resetBomAndRouting)
            {
                // Also reset bill of materials (components) and routing of this work order position (BESTAWUMAE / BESTAWV)
                await beasContext.WorkOrderMaterials
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ExecuteUpdateAsync(set => set
                        .SetProperty(x => x.Closed, false), ct);

                await beasContext.WorkOrderRoutings
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ExecuteUpdateAsync(set => set
                        .SetProperty(x => x.Closed, false), ct);
            }

            // Revert absolute reservations of this work order position back to planned
            // (LinkType 'wo'), so they can be issued again afterwards.
            await beasContext.Reservations
                .Where(x => x.ReservationType == AssignedReservationType
                    && x.LinkType == ReservationWorkOrderBaseType
                    && x.LinkDocEntry == docEntry
                    && x.LinkLineNum == lineNumber)
                .ExecuteUpdateAsync(set => set
                    .SetProperty(x => x.ReservationType, PlannedReservationType), ct);

            // The change log entry is written before the commit, so it is kept or dropped together
            // with the updates.
            await changeLog.WriteInfoAsync(WorkOrderPositionChangeLog.Reopened(docEntry, lineNumber, currentUser, ChangeLogOrigin), ct);

            if (tx is not null)
            {
                await tx.CommitAsync(ct);
            }

            // The webhook is published only after the commit, so no event goes out for changes
            // that were rolled back. A failure while publishing is thrown after the data is
            // already committed.
            if (headerReopened)
            {
                await Others.Webhooks.WebhookDomainEvents.PublishWorkOrderEventAsync(webhookPublisher, "workorders.reopened", docEntry);
            }

            // The position is read back after the commit, so the returned DTO shows the reopened
            // state.
            return await ReadPositionAsync(docEntry, lineNumber);
        }
        finally
        {
            if (tx is not null)
            {
                // Disposing a transaction that was never committed rolls it back, so an exception
                // in any step above undoes all of the bulk updates.
                await tx.DisposeAsync();
            }
        }
    }

    public async Task<WorkOrderPositionDto> ClearWipAccountAsync(int docEntry, int lineNumber, CancellationToken ct = default)
    {
        // The checks from here to the legacy call each throw before anything is posted: existence,
        // open position, work order type, perpetual inventory with balancing, and an existing WIP
        // balance.
        await EnsureExistsAsync(docEntry, lineNumber);

        var closed = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .Select(x => x.Closed)
            .FirstAsync(ct);

        if (closed)
        {
            throw new RenrizaOperationException("The WIP account cannot be cleared on a closed work order position.", 409);
        }

        await EnsureNotWipDifferenceTypeAsync(beasContext, docEntry, ct);

        await EnsureWipBalancingOnAsync(ct);

        // This journal snapshot is used twice: to check that there is a balance to clear, and as
        // the baseline for detecting the entry the legacy call adds.
        var journalBefore = await journalReader.JournalLinesAsync(docEntry, lineNumber, ct);

        await EnsureWipBalanceToClearAsync(docEntry, lineNumber, journalBefore, ct);

        var path = $"/odata4/v1/WorkorderPos/WipClear({docEntry},{lineNumber})";

        // CancellationToken.None is passed here, so cancelling the request does not abandon the
        // legacy call or the reading of its answer.
        var response = await legacyApiClient.GetAsync(path, CancellationToken.None);

        var body = await response.Content.ReadAsStringAsync(CancellationToken.None);

        if (!response.IsSuccessStatusCode)
        {
            // When no error message can be extracted, the raw body is used as the message, and the
            // legacy HTTP status is passed on.
            var message = LegacyFunctionResponse.ExtractErrorMessage(body) ?? body;

            throw new RenrizaOperationException($"RENRIZA Error: {message}", (int)response.StatusCode);
        }

        // A success status can still carry a failure in its body. That case is reported as 502.
        if (LegacyFunctionResponse.IsFailure(body))
        {
            throw new RenrizaOperationException("The legacy service could not clear the WIP account. Check the item's account determination.", 502);
        }

        // The clearing can report success without posting anything. Only the
        // read-back journal tells whether an entry of this position was actually posted.
        IReadOnlyList<BeasBusiness.Others.PostCalculation.Engine.GalsalorJournalLine> journalAfter;

        try
        {
            // The read-back uses CancellationToken.None too, so a cancelled request cannot leave
            // the outcome of a call that was already sent unchecked.
            journalAfter = await journalReader.JournalLinesAsync(docEntry, lineNumber, CancellationToken.None);
        }
        catch (Exception ex)
        {
            // The legacy service did its work; calling it again just to repair the
            // read-back would clear twice. Say plainly that the outcome is unknown,
            // instead of pretending the request failed.
            logger.LogWarning(ex, "Clear WIP Account on work order position {DocEntry}/{LineNumber}: the legacy service answered success, but the journal could not be read back to confirm the posting.",
                                  docEntry,
                                  lineNumber);

            throw new BusinessRuleException(
                "WO_POSITION_WIP_CLEAR_UNCONFIRMED",
                "SYSTEM.MESSAGES.ERRORS.WO_POSITION_WIP_CLEAR_UNCONFIRMED",
                $"The WIP clearing of work order position {docEntry}/{lineNumber} was sent, but the posting could not be confirmed. Check the position's journal entries before clearing again.")
            {
                Status = StatusCodes.Status502BadGateway,
                Params = new Dictionary<string, object?> { ["docEntry"] = docEntry, ["lineNumber"] = lineNumber },
                MessageParams = new Dictionary<string, object?> { ["docEntry"] = docEntry, ["lineNumber"] = lineNumber }
            };
        }

        // Null means the after-snapshot holds no entry of this position that was missing before,
        // even though the legacy service answered success.
        var clearingEntry = WorkOrderWipClear.NewClearingEntry(journalBefore, journalAfter);

        if (clearingEntry is null)
        {
            throw new BusinessRuleException(
                "WO_POSITION_WIP_CLEAR_NOT_POSTED",
                "SYSTEM.MESSAGES.ERRORS.WO_POSITION_WIP_CLEAR_NOT_POSTED",
                $"The WIP account of work order position {docEntry}/{lineNumber} was not cleared: no journal entry was posted. Check the position's WIP variance account and the \"Balance WIP account\" setting; after changing that setting, restart the Beas server engine.")
            {
                Status = StatusCodes.Status502BadGateway,
                Params = new Dictionary<string, object?> { ["docEntry"] = docEntry, ["lineNumber"] = lineNumber },
                MessageParams = new Dictionary<string, object?> { ["docEntry"] = docEntry, ["lineNumber"] = lineNumber }
            };
        }

        // The value returned by NewClearingEntry is logged as the transaction id of the posted
        // entry.
        logger.LogInformation("Clear WIP Account posted journal entry {TransId} for work order position {DocEntry}/{LineNumber}.",
                              clearingEntry,
                              docEntry,
                              lineNumber);

        return await ReadPositionAsync(docEntry, lineNumber);
    }

    private async Task EnsureWipBalancingOnAsync(CancellationToken ct)
    {
        // FirstOrDefaultAsync gives the default value when there is no company row, and
        // IsPerpetualInventory then decides from that default.
        var perpetual = await beasContext.CompanyInfo.AsNoTracking()
            .Select(c => c.ContinuousInventory)
            .FirstOrDefaultAsync(ct);

        // Perpetual inventory is checked before the balancing setting, so a company without it
        // gets that reason even if balancing is also off.
        if (!WorkOrderWipClear.IsPerpetualInventory(perpetual))
        {
            throw new BusinessRuleException(
                "WO_POSITION_WIP_CLEAR_NO_PERPETUAL_INVENTORY",
                "SYSTEM.MESSAGES.ERRORS.WO_POSITION_WIP_CLEAR_NO_PERPETUAL_INVENTORY",
                "The WIP account cannot be cleared: Clear WIP Account needs perpetual inventory, and this company does not use it. Nothing was posted.");
        }

        // The setup value is passed to IsBalancingOff as read. The method returns normally in
        // every case except when that helper reports balancing as off.
        var balancing = await ReadCompanySetupAsync("mw_wiaausgleich", ct);

        if (!WorkOrderWipClear.IsBalancingOff(balancing))
        {
            return;
        }

        throw new BusinessRuleException(
            "WO_POSITION_WIP_CLEAR_BALANCING_OFF",
            "SYSTEM.MESSAGES.ERRORS.WO_POSITION_WIP_CLEAR_BALANCING_OFF",
            "The WIP account cannot be cleared: \"Balance WIP account\" is set to No in the configuration wizard. Nothing was posted.");
    }

    // The balance check is skipped while a WIP difference script is configured.
    private async Task EnsureWipBalanceToClearAsync(int docEntry, int lineNumber, IReadOnlyList<BeasBusiness.Others.PostCalculation.Engine.GalsalorJournalLine> journal, CancellationToken ct)
    {
        // Any non-blank script value skips the balance check entirely, so the legacy call is made
        // even when the journal shows no WIP balance.
        var script = await ReadCompanySetupAsync("wipdiffscript", ct);

        if (!string.IsNullOrWhiteSpace(script))
        {
            return;
        }

        var amountDecimals = await beasContext.CompanyInfo.AsNoTracking()
            .Select(c => c.AmountDecimals)
            .FirstOrDefaultAsync(ct);

        // A missing decimals setting falls back to 2, so balances are judged at two decimal
        // places. The call only goes ahead when at least one account has something to clear.
        if (WorkOrderWipClear.AccountsToClear(journal, amountDecimals ?? 2).Count > 0)
        {
            return;
        }

        throw new BusinessRuleException(
            "WO_POSITION_WIP_CLEAR_NO_BALANCE",
            "SYSTEM.MESSAGES.ERRORS.WO_POSITION_WIP_CLEAR_NO_BALANCE",
            $"Work order position {docEntry}/{lineNumber} has no WIP balance to clear: none of its posted accounts that are marked as WIP accounts has a balance. Nothing was posted.")
        {
            Params = new Dictionary<string, object?> { ["docEntry"] = docEntry, ["lineNumber"] = lineNumber },
            MessageParams = new Dictionary<string, object?> { ["docEntry"] = docEntry, ["lineNumber"] = lineNumber }
        };
    }

    /// <summary>
    /// The context is passed in as a parameter, so this static check works without a service
    /// instance.
    /// </summary>
    internal static async Task EnsureNotWipDifferenceTypeAsync(BeasDbContext beasContext, int docEntry, CancellationToken ct)
    {
        var type = await beasContext.WorkOrders.AsNoTracking()
            .Where(x => x.DocEntry == docEntry)
            .Select(x => x.Type)
            .FirstOrDefaultAsync(ct);

        // A work order with no type, or a missing work order, is allowed through, because there is
        // no production type to look up.
        if (string.IsNullOrEmpty(type))
        {
            return;
        }

        var wipDifferencePosting = 1;

        // Only a production type whose code matches and whose WipDiff equals 1 blocks the
        // clearing. Any other WipDiff value lets it through.
        var wipDifference = await beasContext.ProductionTypes.AsNoTracking()
            .AnyAsync(t => t.Code == type && t.WipDiff == wipDifferencePosting, ct);

        if (!wipDifference)
        {
            return;
        }

        throw new BusinessRuleException(
            "WO_POSITION_WIP_CLEAR_WIP_DIFFERENCE_TYPE",
            "SYSTEM.MESSAGES.ERRORS.WO_POSITION_WIP_CLEAR_WIP_DIFFERENCE_TYPE",
            $"The WIP account cannot be cleared in the web client for work orders of type '{type}': this type has \"WIP Diff\" set, and its WIP account can only be cleared in the beas desktop. Clear the WIP account in the beas desktop.")
        {
            Params = new Dictionary<string, object?> { ["docEntry"] = docEntry, ["type"] = type },
            MessageParams = new Dictionary<string, object?> { ["type"] = type }
        };
    }

    /// <summary>
    /// Recalculates the sub-assembly components' quantities and the BOM totals of an
    /// open work order position from its current assembly quantity.
    /// </summary>
    public async Task<WorkOrderPositionDto> RefreshAssemblyQuantityAsync(int docEntry, int lineNumber, CancellationToken ct = default)
    {
        // Like Clear WIP Account, the refresh only runs on an open position and rejects a closed
        // one with a 409.
        await EnsureExistsAsync(docEntry, lineNumber);

        var closed = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .Select(x => x.Closed)
            .FirstAsync(ct);

        if (closed)
        {
            throw new RenrizaOperationException("Assembly quantities cannot be updated on a closed work order position.", 409);
        }

        // The refresher works on the same context. Its result only supplies the counts for the log
        // line below.
        var result = await new AssemblyQuantityRefresher(beasContext).RefreshAsync(docEntry, lineNumber, ct);

        logger.LogInformation("Assembly quantities of work order position {DocEntry}/{LineNumber} updated: {SubAssemblies} sub-assembly position(s), {Totals} BOM total(s), {Reservations} reservation line(s) removed", docEntry, lineNumber, result.SubAssembliesUpdated, result.TotalsUpdated, result.ReservationsRemoved);

        return await ReadPositionAsync(docEntry, lineNumber);
    }

    /// <summary>Prints a work order position through the legacy service's Print function.</summary>
    public async Task<WorkOrderPositionDto> PrintAsync(int docEntry,
                                                       int lineNumber,
                                                       string? outputType,
                                                       string? printer,
                                                       bool setPrintFlag,
                                                       CancellationToken ct = default)
    {
        // Only existence is checked, so closed positions can be printed as well.
        await EnsureExistsAsync(docEntry, lineNumber);

        var path = $"/odata4/v1/WorkorderPos/Print({docEntry},{lineNumber},{ODataStringLiteral(outputType)},{ODataStringLiteral(printer)},{(setPrintFlag ? "true" : "false")})";

        // Unlike the WIP clearing, this call passes the caller's token, so a cancelled request can
        // stop the print call.
        var response = await legacyApiClient.GetAsync(path, ct);

        var body = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
        {
            var message = LegacyFunctionResponse.ExtractErrorMessage(body) ?? body;

            throw new RenrizaOperationException($"RENRIZA Error: {message}", (int)response.StatusCode);
        }

        // A success status with a failure in its body is reported as 502, as in the WIP clearing.
        if (LegacyFunctionResponse.IsFailure(body))
        {
            throw new RenrizaOperationException("The legacy service could not print the work order position. Check that a print layout is assigned.", 502);
        }

        // The position is read back, so a print flag set by the legacy service shows in the
        // returned DTO.
        return await ReadPositionAsync(docEntry, lineNumber);
    }

    /// <summary>Doubles embedded single quotes per OData and URL-encodes the literal.</summary>
    private static string ODataStringLiteral(string? value) => "'" + Uri.EscapeDataString((value ?? string.Empty).Replace("'", "''")) + "'";

}
