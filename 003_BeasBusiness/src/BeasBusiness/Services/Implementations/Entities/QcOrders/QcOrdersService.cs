/*
 * Reads, edits and deletes QC order headers through the injected BeasDbContext, and sets the lock
 * status of an order's batch through the SAP Service Layer client. Get is the single read shape: a
 * no-tracking query made expandable so the QcSampleOutcome predicates and the mapper expression
 * are inlined into one translatable query. Every method that returns an order reads it back
 * through Get, so results carry the same derived counts and lookup values. UpdateAsync resolves
 * catalog codes with QcStatusCatalogLookup before saving. DeleteAsync checks the order's lines,
 * then removes the whole order in one save.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Mappings.Entities.QcOrder;
using BeasBusiness.Mappings.Entities.QcOrder.QcOrderAttachment;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Others.Shared.Sap;
using LinqKit;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

public partial class QcOrdersService : IQcOrdersRepository
{
    /// <summary>
    /// The lookup built in the constructor reads through this same context instance.
    /// </summary>
    private readonly BeasDbContext beasContext;
    private readonly QcStatusCatalogLookup catalogLookup;
    /// <summary>
    /// Used only by SetBatchBlockedAsync; batch status changes go to SAP, not through this context.
    /// </summary>
    private readonly ISapServiceLayerClient sapClient;

    public QcOrdersService(BeasDbContext beasContext, ISapServiceLayerClient sapClient)
    {
        this.beasContext = beasContext;
        this.sapClient = sapClient;
        catalogLookup = new QcStatusCatalogLookup(beasContext);
    }

    // Header rows with the values the mapper takes from samples, parent order, batch, partner,
    // inspection plan, item and work order.
    public IQueryable<QcOrderDto> Get() =>
        from db in beasContext.QcOrders.AsNoTracking().AsExpandable()
        let parent = beasContext.QcOrders.Where(p => p.ChargeId == db.ParentChargeId).OrderBy(p => p.DocumentNumber).FirstOrDefault()
        let batch = beasContext.BatchNumbers.Where(b => b.ItemCode == db.ItemCode && b.DistNumber == db.BatchNumber).FirstOrDefault()
        let partner = beasContext.BusinessPartners.Where(bp => bp.CardCode == db.CardCode).FirstOrDefault()
        let plan = beasContext.QcInspectionPlans.Where(q => q.ItemCode == db.ItemCode)
            .OrderBy(q => q.CustomerId == db.CardCode ? 0 : 1).FirstOrDefault()
        let item = beasContext.Items.Where(i => i.ItemCode == db.ItemCode).FirstOrDefault()
        let workOrder = beasContext.WorkOrders.Where(w => w.DocEntry == db.ProductionDocEntry).FirstOrDefault()
        select QcOrderMapper.FromDbToDto.Invoke(db,
            beasContext.QcOrderMeasurements.Count(m => m.ChargeId == db.ChargeId && m.DocumentNumber == db.DocumentNumber && QcSampleOutcome.IsOpen.Invoke(m)),
            beasContext.QcOrderMeasurements.Count(m => m.ChargeId == db.ChargeId && m.DocumentNumber == db.DocumentNumber && QcSampleOutcome.IsOk.Invoke(m)),
            beasContext.QcOrderMeasurements.Count(m => m.ChargeId == db.ChargeId && m.DocumentNumber == db.DocumentNumber && QcSampleOutcome.IsError.Invoke(m)),
            parent == null ? null : parent.DocumentNumber,
            parent == null ? null : parent.NodeId,
            batch == null ? null : batch.Status,
            partner == null ? null : partner.CardName,
            plan == null ? null : plan.RecordingType,
            plan == null ? null : plan.OrderRelease,
            item == null ? null : item.MatchCode,
            item == null ? null : item.RawMaterialCode,
            item == null ? null : item.MaterialGroupCode,
            plan == null ? null : plan.GroupId,
            workOrder == null ? null : workOrder.SalesOrder,
            item == null ? null : item.ManageBatchNumbers);

    /// <summary>
    /// Two queries: the projected header matched on all three key parts, then its attachments
    /// ordered by SortId. With no header it returns null and never reads attachments.
    /// </summary>
    public async Task<QcOrderDto?> GetByKeyAsync(string chargeId, int documentNumber, string nodeId)
    {
        QcOrderDto? order = await Get().FirstOrDefaultAsync(x =>
            x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId);
        if (order == null) return null;
        order.Attachments = await beasContext.QcOrderAttachments.AsNoTracking()
            .Where(a => a.ChargeId == chargeId && a.DocumentNumber == documentNumber && a.NodeId == nodeId)
            .OrderBy(a => a.SortId)
            .Select(QcOrderAttachmentMapper.FromDbToDto)
            .ToListAsync();
        return order;
    }

    /// <summary>
    /// Resolves the DocEntry to its key first, so a found order costs three round trips: key,
    /// header, attachments.
    /// </summary>
    public async Task<QcOrderDto?> GetByDocEntryAsync(int docEntry)
    {
        QcOrderKey? key = await FindKeyAsync(docEntry);
        return key == null ? null
            : await GetByKeyAsync(key.ChargeId, key.DocumentNumber, key.NodeId);
    }

    // Reads the header's full key back off the row with this DocEntry.
    public async Task<QcOrderKey?> FindKeyAsync(int docEntry)
    {
        return await beasContext.QcOrders.AsNoTracking()
            .Where(x => x.DocEntry == docEntry)
            .Select(x => new QcOrderKey(x.ChargeId, x.DocumentNumber, x.NodeId))
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Edits only QcInfo, batch number, block reason, valuation and the UDFs, then saves and
    /// returns the re-read projection. A missing row throws EntityNotFoundException, and a closed
    /// one throws InvalidOperationException before anything changes.
    /// </summary>
    public async Task<QcOrderDto> UpdateAsync(string chargeId, int documentNumber, string nodeId, QcOrderDto dto, string currentUser)
    {
        QcOrderDB? dbEntity = await beasContext.QcOrders.FirstOrDefaultAsync(x =>
            x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId);

        if (dbEntity == null)
            throw new EntityNotFoundException("QC_ORDER", new object[] { chargeId, documentNumber, nodeId });

        if (QcOrderFlags.IsClosed(dbEntity.ClosedFlag))
            throw new InvalidOperationException($"QC Order '{chargeId}' is closed and cannot be edited.");

        // Copied as sent, so a null QcInfo in the DTO clears the stored text.
        dbEntity.QcInfo = dto.QcInfo;

        // BatchNumber is only taken over when the item is batch-managed.
        if (await IsItemBatchManagedAsync(dbEntity.ItemCode))
            dbEntity.BatchNumber = dto.BatchNumber;

        // BLOCK_REASON / VALUATION are the free texts; BlockReasonId / Valuation are
        // the catalog codes. A free text counts as typed only when it differs from
        // the stored one after trimming.
        bool blockReasonTextTyped = dto.BlockReason != null && TextChanged(dbEntity.BlockReason, dto.BlockReason);
        // Both flags are taken before the catalog step below overwrites the texts, so they compare
        // against the values that were stored when the request arrived.
        bool valuationTextTyped = dto.ValuationInfo != null && TextChanged(dbEntity.ValuationInfo, dto.ValuationInfo);

        // A changed code resolves through the catalog and refreshes its text. A null
        // code and a resubmit of the stored code both leave the stored values alone.
        if (dto.BlockReasonId != null && QcStatusCatalogLookup.CodeChanged(dbEntity.BlockReasonId, dto.BlockReasonId))
        {
            (string BlockReasonId, string Description)? reason = await catalogLookup.ResolveBlockReasonAsync(dto.BlockReasonId);
            // A blank code resolves to null and clears both the code and its text. An unknown code
            // throws ValidationException from the lookup, and nothing has been saved at that
            // point.
            dbEntity.BlockReasonId = reason?.BlockReasonId;
            dbEntity.BlockReason = reason?.Description;
        }

        if (dto.Valuation != null && QcStatusCatalogLookup.CodeChanged(dbEntity.Valuation, dto.Valuation))
        {
            (string Valuation, string Description)? valuation = await catalogLookup.ResolveValuationAsync(dto.Valuation);
            dbEntity.Valuation = valuation?.Valuation;
            // Unlike the block-reason description, the catalog valuation text is trimmed before it
            // is stored.
            dbEntity.ValuationInfo = valuation?.Description?.Trim();
        }

        // Typed text is applied last, so it wins over the catalog text. Example: the stored code
        // is A with text Damaged. A request with code B and text Damaged changes the code and
        // takes B's catalog description. Code B with text Scratched stores B and Scratched.
        if (blockReasonTextTyped) dbEntity.BlockReason = NullIfBlank(dto.BlockReason);
        if (valuationTextTyped) dbEntity.ValuationInfo = NullIfBlank(dto.ValuationInfo);

        // All fifteen are overwritten, so a UDF left null in the DTO is cleared.
        ApplyUdfs(dto, dbEntity);  // UDFs 1–15
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();
        // Re-read through Get so the reply has the derived counts and lookups; the null-forgiving
        // operator relies on the row just saved still being there.
        return (await GetByKeyAsync(chargeId, documentNumber, nodeId))!;
    }

    // Null, empty and all-space are the same "nothing here".
    private static bool TextChanged(string? stored, string? incoming)
        => (stored ?? "").Trim() != (incoming ?? "").Trim();

    // An emptied text saves as null.
    private static string? NullIfBlank(string? text)
        => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    // Only items with ManageBatchNumbers = "Y" take a batch number.
    private async Task<bool> IsItemBatchManagedAsync(string itemCode)
        => await beasContext.Items.AsNoTracking()
            .AnyAsync(i => i.ItemCode == itemCode.TrimEnd() && i.ManageBatchNumbers == "Y");

    private static void ApplyUdfs(QcOrderDto dto, QcOrderDB dbEntity)
    {
        dbEntity.UDF1 = dto.UDF1;
        dbEntity.UDF2 = dto.UDF2;
        dbEntity.UDF3 = dto.UDF3;
        dbEntity.UDF4 = dto.UDF4;
        dbEntity.UDF5 = dto.UDF5;
        dbEntity.UDF6 = dto.UDF6;
        dbEntity.UDF7 = dto.UDF7;
        dbEntity.UDF8 = dto.UDF8;
        dbEntity.UDF9 = dto.UDF9;
        dbEntity.UDF10 = dto.UDF10;
        dbEntity.UDF11 = dto.UDF11;
        dbEntity.UDF12 = dto.UDF12;
        dbEntity.UDF13 = dto.UDF13;
        dbEntity.UDF14 = dto.UDF14;
        dbEntity.UDF15 = dto.UDF15;
    }

    // Removes the order with its lines, samples and attachments, children first.
    public async Task DeleteAsync(string chargeId, int documentNumber, string nodeId)
    {
        // Tracked load, since the header itself is removed below.
        QcOrderDB? header = await beasContext.QcOrders.FirstOrDefaultAsync(x =>
            x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId);

        if (header == null)
            throw new EntityNotFoundException("QC_ORDER", new object[] { chargeId, documentNumber, nodeId });

        // The children are keyed on charge and document number alone, so an order
        // with several generations is refused rather than removed all at once.
        if (await beasContext.QcOrders.CountAsync(x =>
            x.ChargeId == chargeId && x.DocumentNumber == documentNumber) > 1)
            throw new InvalidOperationException(
                $"QC Order '{chargeId}' has several generations and cannot be removed here.");

        // Lines are loaded first because both refusal checks read them, and both checks run before
        // anything is removed.
        List<QcOrderLineDB> lines = await beasContext.QcOrderLines
            .Where(l => l.ChargeId == chargeId && l.DocumentNumber == documentNumber)
            .ToListAsync();

        // Either refusal leaves every row in place: any line with Release 1, or, next, any line
        // with a non-blank measured value text.
        if (lines.Any(l => l.Release == 1))
            throw new InvalidOperationException($"QC Order '{chargeId}' has released measurements and cannot be removed.");

        if (lines.Any(l => !string.IsNullOrWhiteSpace(l.MeasuredValueText)))
            throw new InvalidOperationException($"QC Order '{chargeId}' already has measured values and cannot be removed.");

        // Samples and attachments are fetched only after the checks pass, so a refused delete
        // reads neither.
        List<QcOrderMeasurementDB> samples = await beasContext.QcOrderMeasurements
            .Where(m => m.ChargeId == chargeId && m.DocumentNumber == documentNumber)
            .ToListAsync();
        List<QcOrderAttachmentDB> attachments = await beasContext.QcOrderAttachments
            .Where(a => a.ChargeId == chargeId && a.DocumentNumber == documentNumber)
            .ToListAsync();

        // The delete runs in an explicit Serializable transaction, but only against a
        // relational provider; otherwise there is no isolation level to raise.
        var transaction = beasContext.Database.IsRelational()
            ? await beasContext.Database.BeginTransactionAsync(global::System.Data.IsolationLevel.Serializable)
            : null;
        // The removals are only staged in the change tracker; the single SaveChangesAsync below
        // sends all four kinds of row together.
        try
        {
            beasContext.QcOrderLines.RemoveRange(lines);
            beasContext.QcOrderMeasurements.RemoveRange(samples);
            beasContext.QcOrderAttachments.RemoveRange(attachments);
            beasContext.QcOrders.Remove(header);

            await beasContext.SaveChangesAsync();

            // Commit happens only after the save has succeeded. If the save throws, the
            // transaction is disposed uncommitted, which rolls the delete back.
            if (transaction != null)
                await transaction.CommitAsync();
        }
        finally
        {
            if (transaction != null)
                await transaction.DisposeAsync();
        }
    }

    /// <summary>
    /// Looks up the order's batch, PATCHes its status in SAP to locked or released, and returns the
    /// projection re-read afterwards. Nothing is saved through the context.
    /// </summary>
    public async Task<QcOrderDto> SetBatchBlockedAsync(string chargeId, int documentNumber, string nodeId, bool blocked)
    {
        // Untracked read: the header is only a source of item and batch and is never changed here.
        var entity = await beasContext.QcOrders.AsNoTracking()
            .FirstOrDefaultAsync(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId);
        if (entity == null)
            throw new KeyNotFoundException(
                $"QC Order with ChargeId '{chargeId}', DocumentNumber '{documentNumber}' and NodeId '{nodeId}' not found.");

        // Only null or empty values are refused here; a whitespace-only value passes and becomes
        // empty after TrimEnd.
        if (string.IsNullOrEmpty(entity.ItemCode) || string.IsNullOrEmpty(entity.BatchNumber))
            throw new InvalidOperationException("This order has no item/batch number to block or release.");

        // Trailing spaces are dropped before matching against the batch table's ItemCode and
        // DistNumber.
        var itemCode = entity.ItemCode.TrimEnd();
        var batchNumber = entity.BatchNumber.TrimEnd();

        var absEntry = await beasContext.BatchNumbers
            .Where(b => b.ItemCode == itemCode && b.DistNumber == batchNumber)
            .Select(b => b.AbsEntry)
            .FirstOrDefaultAsync();
        // When the lookup yields no AbsEntry, the method throws before any request reaches SAP.
        if (absEntry == null)
            throw new InvalidOperationException(
                $"Batch '{batchNumber}' for item '{itemCode}' is not registered in SAP (no matching OBTN row).");

        // bdsStatus_Locked and bdsStatus_Released are the Service Layer's values for a batch's
        // Status property.
        var status = blocked ? "bdsStatus_Locked" : "bdsStatus_Released";
        // Only Status is sent, addressed to the BatchNumberDetails entity keyed by AbsEntry.
        await sapClient.PatchAsync($"BatchNumberDetails({absEntry})", new { Status = status });

        // FirstAsync, unlike the other reads, throws if the order has gone since the first lookup.
        return await Get()
            .FirstAsync(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId);
    }
}
