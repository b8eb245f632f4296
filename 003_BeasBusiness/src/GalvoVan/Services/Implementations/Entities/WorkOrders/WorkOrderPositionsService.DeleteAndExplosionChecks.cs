/*
 * Deletes work order positions and refuses position creates or structure refreshes whose legacy
 * explosion would need configurator input. DeleteAsync asks CanDeleteAsync which lines are
 * affected. Inside one transaction on relational providers, it then removes structure rows,
 * per-line extras and the positions, and finally realigns the header item. The configurator checks
 * run PositionExploder.ScanFormulasAsync, filter the formula sites it finds, and ask
 * ExplosionFormulaCheck for the first question. A question becomes a BusinessRuleException.
 * WriteProtocolNoticesAsync stores explosion notices as protocol rows, retrying when a row number
 * collides.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasProtokoll;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.PurchaseInvoice;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderAllocation;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionReservation;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using System.Linq.Expressions;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.WorkOrders.Explosion;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    /// <summary>
    /// Removes the rows that hang off each given line, using set-based ExecuteDeleteAsync. These
    /// deletes run on the database at once and bypass the change tracker, so tracked copies of
    /// those rows are not updated. An empty list matches nothing. Allocations whose LineNumber is
    /// null are never deleted here.
    /// </summary>
    private async Task DeletePositionExtrasAsync(int docEntry, List<int> lines, CancellationToken ct)
    {
        await beasContext.WorkOrderPositionParameters
            .Where(x => x.DocEntry == docEntry && lines.Contains(x.LineNumber))
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderCalculationSchemas
            .Where(x => x.DocEntry == docEntry && lines.Contains(x.LineNumber))
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderPositionJournals
            .Where(x => x.DocEntry == docEntry && lines.Contains(x.LineNumber))
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderAllocations
            .Where(x => x.DocEntry == docEntry && x.LineNumber != null && lines.Contains(x.LineNumber.Value))
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderConfigVarEntries
            .Where(x => x.DocEntry == docEntry && lines.Contains(x.LineNumber))
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderPositionReservations
            .Where(x => x.DocEntry == docEntry && lines.Contains(x.LineNumber))
            .ExecuteDeleteAsync(ct);
    }

    /// <summary>
    /// Returns PrepareMergeAsync's NotNative result for a dry run that passes an empty string
    /// argument. Clearing the change tracker in finally discards anything the dry run loaded or
    /// changed, even when it throws, so a later SaveChanges cannot persist it.
    /// </summary>
    public async Task<string?> WhyNotNativeAsync(
        int docEntry, int lineNumber, WorkOrderPositionRefreshCheckDto scope,
        CancellationToken ct = default)
    {
        try
        {
            return (await PrepareMergeAsync(docEntry, lineNumber, scope, string.Empty, ct)).NotNative;
        }
        finally
        {
            beasContext.ChangeTracker.Clear();
        }
    }

    public async Task EnsureLegacyRefreshAsksNothingAsync(
        int docEntry, int lineNumber, WorkOrderPositionRefreshCheckDto scope,
        CancellationToken ct = default)
    {
        // Loads the position, header and highest line untracked, because this check only reads.
        var position = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct)
            ?? throw new EntityNotFoundException("WORK_ORDER_POSITION", docEntry, lineNumber);

        var header = await beasContext.WorkOrders
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct)
            ?? throw new EntityNotFoundException("WORK_ORDER", docEntry);

        var lastLine = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => p.DocEntry == docEntry)
            .MaxAsync(p => p.LineNumber, ct);

        // Sites targeting "Material" count only when the scope refreshes the BOM; every other
        // target counts only when it refreshes the routing. With RefreshesBom true and
        // RefreshesRouting false, a question on a routing site is ignored.
        var question = await FindLegacyExplosionQuestionAsync(header, position, lastLine, true,
            site => site.Target == "Material" ? scope.RefreshesBom : scope.RefreshesRouting, ct);
        if (question != null)
        {
            throw ConfiguratorInputRefusal(
                "WO_POSITION_REFRESH_CONFIGURATOR_INPUT", question,
                "Run the Structure Refresh in the Beas desktop. The structure was not changed.");
        }
    }

    /// <summary>
    /// Builds an unsaved probe position from the DTO, so the scan sees the position as it would be
    /// created.
    /// </summary>
    private async Task EnsureLegacyCreateAsksNothingAsync(
        WorkOrderDB header, WorkOrderPositionDto dto, CancellationToken ct)
    {
        var probe = ExplosionProbe(header.DocEntry, dto);
        // The probe's own line number is also passed as the last line number, since after the
        // insert it would be the highest line.
        probe.LineNumber = await NextLineNumberAsync(header.DocEntry, ct);
        probe.Configuration = dto.Configuration;
        // Refresh is false and every site is in scope, because a create explodes the whole
        // structure.
        var question = await FindLegacyExplosionQuestionAsync(header, probe, probe.LineNumber, false, _ => true, ct);
        if (question != null)
        {
            throw ConfiguratorInputRefusal(
                "WO_POSITION_CREATE_CONFIGURATOR_INPUT", question,
                "Create the position in the Beas desktop. Nothing was saved.");
        }
    }

    private async Task<ExplosionFormulaQuestion?> FindLegacyExplosionQuestionAsync(
        WorkOrderDB header, WorkOrderPositionDB position, int lastLineNumber, bool refresh,
        Func<ExplosionFormulaSite, bool> inScope, CancellationToken ct)
    {
        // A new exploder per call, built from the shared context and the lookups from
        // ExplosionLookups().
        var exploder = new PositionExploder(beasContext, ExplosionLookups());
        var scan = await exploder.ScanFormulasAsync(header, position, lastLineNumber, refresh, ct);
        // Only in-scope sites reach the question lookup; a null result means the explosion can run
        // without asking anything.
        var question = await ExplosionFormulaCheck.FindQuestionAsync(
            beasContext, header.DocEntry, scan.Sites.Where(inScope).ToList(), ct);
        if (question != null)
        {
            // Logged before returning so the refusal the caller raises can be traced to the item,
            // site and field.
            logger.LogInformation(
                "Work order {DocEntry}: the legacy explosion of item {ItemCode} would ask a configurator question " +
                "({Target} {PositionId} of {StructureCode}, field {Field}): {Reason}",
                header.DocEntry, position.ItemCode, question.Target, question.PositionId,
                question.StructureCode, question.Field, question.Reason);
        }
        return question;
    }

    /// <summary>
    /// Params carries the raw question values for clients, with a null variable sent as an empty
    /// string. MessageParams holds only the two placeholders used by the translated
    /// SYSTEM.MESSAGES.ERRORS key.
    /// </summary>
    private static BusinessRuleException ConfiguratorInputRefusal(
        string code, ExplosionFormulaQuestion question, string whatToDo)
    {
        // Invariant culture keeps the line number free of culture-specific formatting in both the
        // message and MessageParams.
        var positionId = question.PositionId.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
        return new BusinessRuleException(
            code, $"SYSTEM.MESSAGES.ERRORS.{code}",
            $"The configurator formulas of item {question.StructureCode}, line {positionId}, need an answer " +
            $"that only the Beas desktop can ask for. {whatToDo}")
        {
            Params = new Dictionary<string, object>
            {
                ["itemCode"] = question.StructureCode,
                ["positionId"] = question.PositionId,
                ["target"] = question.Target,
                ["field"] = question.Field,
                ["variable"] = question.VariableId ?? string.Empty,
                ["reason"] = question.Reason
            },
            MessageParams = new Dictionary<string, object>
            {
                ["itemCode"] = question.StructureCode,
                ["positionId"] = positionId
            }
        };
    }

    /// <summary>
    /// Returns true only when no production time, time receipt, QC order, purchase invoice line or
    /// purchase order line points at this operation through its document, line and operation id.
    /// </summary>
    private async Task<bool> CanDeleteOperationAsync(
        WorkOrderRoutingDB operation, CancellationToken ct)
    {
        var docEntry = operation.DocEntry;
        var lineNumber = operation.LineNumber;
        var posId = operation.PosId;

        // The || chain short-circuits. If a time receipt exists, the QC, invoice and order queries
        // never run and the method returns false.
        var referenced = await beasContext.ProductionTimes.AsNoTracking().AnyAsync(
                   x => x.BelnrId == docEntry && x.BelposId == lineNumber && x.PosId == posId, ct)
            || await beasContext.WorkOrderTimeReceipts.AsNoTracking().AnyAsync(
                   x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId, ct)
            || await beasContext.QcOrders.AsNoTracking().AnyAsync(
                   x => x.ProductionDocEntry == docEntry && x.ProductionPositionId == lineNumber
                        && x.ProductionPosId == posId, ct)
            || await beasContext.PurchaseInvoiceLines.AsNoTracking().AnyAsync(
                   x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId == posId, ct)
            || await beasContext.PurchaseOrderLines.AsNoTracking().AnyAsync(
                   x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId == posId, ct);
        return !referenced;
    }

    /// <summary>
    /// Writes one protocol row per notice. On a DbUpdateException, such as another writer taking
    /// the same number, the attempt is repeated up to ProtocolNumberAttempts times. Any other
    /// failure, or the last failed attempt, is logged and that notice is skipped; cancellation
    /// still propagates.
    /// </summary>
    private async Task WriteProtocolNoticesAsync(
        int docEntry, IReadOnlyList<ExplosionNotice> notices, string? currentUser)
    {
        // One timestamp is shared by every notice of this call.
        var now = DateTime.Now;
        foreach (var notice in notices)
        {
            for (var attempt = 1; attempt <= ProtocolNumberAttempts; attempt++)
            {
                BeasProtokollDB? row = null;
                try
                {
                    // The cast to int? makes MaxAsync on an empty table return null instead of
                    // throwing, so the first row gets number 1.
                    var nr = (await beasContext.BeasProtokolls.AsNoTracking().MaxAsync(p => (int?)p.Nr) ?? 0) + 1;
                    row = new BeasProtokollDB
                    {
                        Nr = nr,
                        Priority = 2,
                        Area = "error",
                        Information = notice.Text + "\r\nsource=" + notice.Source + "\r\n",
                        Date = now,
                        Station = "Web",
                        PersonnelId = string.Empty,
                        CurrentUser = currentUser,
                        SapErrorId = string.Empty,
                        BeasErrorId = string.Empty,
                        BaseDocType = "WO",
                        BaseDocEntry = docEntry,
                        BaseLineNum = 0,
                        BaseLineNum2 = 0,
                        BaseInfo = string.Empty
                    };
                    beasContext.BeasProtokolls.Add(row);
                    await beasContext.SaveChangesAsync();
                    break;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Detaching the failed row stops the next SaveChanges from trying to insert it
                    // again alongside the retry's new row.
                    if (row is not null)
                    {
                        beasContext.Entry(row).State = EntityState.Detached;
                    }
                    if (ex is DbUpdateException && attempt < ProtocolNumberAttempts)
                    {
                        continue;
                    }
                    logger.LogError(
                        ex, "The protocol row for blocked work order {DocEntry} could not be written: {Notice}",
                        docEntry, notice.Text);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Deletes the position and every line CanDeleteAsync reports as affected. If the check fails,
    /// the method throws InvalidOperationException with the check's reason key, or a message naming
    /// the blocker.
    /// </summary>
    public async Task DeleteAsync(int docEntry, int lineNumber, string currentUser, CancellationToken ct = default)
    {
        var check = await CanDeleteAsync(docEntry, lineNumber, ct);
        if (!check.CanDelete)
        {
            throw new InvalidOperationException(check.ReasonKey ?? $"WorkOrderPosition {docEntry}-{lineNumber} cannot be deleted ({check.Blocker}).");
        }

        // The header is tracked, so clearing its Item below is saved by SaveChanges.
        var header = await beasContext.WorkOrders
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct);
        var affected = check.AffectedLineNumbers;
        // Reversing the affected list puts its last entries first; the removal below is ordered by
        // this index, so rows go in the reverse of the order CanDeleteAsync listed them.
        var deepestFirst = affected.AsEnumerable().Reverse().ToList();
        // Providers that are not relational have no transactions, so the steps then run without
        // one.
        IDbContextTransaction? tx = beasContext.Database.IsRelational()
            ? await beasContext.Database.BeginTransactionAsync(ct)
            : null;
        try
        {
            // Structure rows and extras go first, through set-based deletes that run on the same
            // connection and so join the transaction.
            await DeleteStructureRowsAsync(docEntry, affected, ct);
            await DeletePositionExtrasAsync(docEntry, affected, ct);

            var rows = await beasContext.WorkOrdersPositions
                .Where(p => p.DocEntry == docEntry && affected.Contains(p.LineNumber))
                .ToListAsync(ct);
            beasContext.WorkOrdersPositions.RemoveRange(rows.OrderBy(p => deepestFirst.IndexOf(p.LineNumber)));
            await beasContext.SaveChangesAsync(ct);

            // With positions left, the header item is synced to them; with none left, a non-null
            // Item is cleared.
            if (header is not null)
            {
                if (await beasContext.WorkOrdersPositions.AsNoTracking().AnyAsync(p => p.DocEntry == docEntry, ct))
                {
                    await SyncHeaderItemCodeAsync(docEntry, header, ct);
                }
                else if (header.Item is not null)
                {
                    header.Item = null;
                    await beasContext.SaveChangesAsync(ct);
                }
            }
            // Commit happens only after every step succeeded. Any exception skips it, and
            // disposing an uncommitted EF Core transaction rolls it back, which undoes the earlier
            // ExecuteDeleteAsync calls too.
            if (tx is not null)
            {
                await tx.CommitAsync(ct);
            }
        }
        finally
        {
            if (tx is not null)
            {
                await tx.DisposeAsync();
            }
        }
    }
}
