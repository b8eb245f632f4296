using BeasBusiness.Data;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderOperation;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Implementations.Entities.GlAccounts;
using BeasBusiness.Services.Implementations.Entities.Items;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    /// <summary>
    /// SAP side of the material-movements grid for a batch of stock transfer drafts: each
    /// bin allocation joined to its bin location for the bin code. ActionType = 2 marks the
    /// receiving leg; the allocation's batch / serial entry rides along.
    /// </summary>
    internal IQueryable<TransferBinRow> BuildSapTransferBinsQuery(IReadOnlyCollection<int> docEntries)
        => from allocation in beasContext.StockTransferBinAllocations.AsNoTracking()
            join bin in beasContext.BinLocations.AsNoTracking() on allocation.BinAbs equals bin.AbsEntry
            where docEntries.Contains(allocation.DocEntry)
            select new TransferBinRow(
                allocation.DocEntry,
                allocation.LineNum,
                allocation.ActionType == SapBinFromWarehouse,
                bin.BinCode,
                allocation.BatchOrSerialAbsEntry,
                null);

    /// <summary>
    /// Beas side: the inventory journal's stock transfer movements (TransType = 67) with the
    /// draft's DocEntry in CreatedBy, joined to their bin journal lines (InOrOut = 1 is the
    /// receiving leg). The batch comes from the bin journal.
    /// </summary>
    internal IQueryable<TransferBinRow> BuildBeasTransferBinsQuery(IReadOnlyCollection<int> docEntries)
        => from movement in beasContext.InventoryJournal.AsNoTracking()
            join journal in beasContext.BeasBinJournal.AsNoTracking() on movement.TransNum equals journal.TransNum
            where movement.TransType == StockTransferObjectType
                  && movement.CreatedBy != null
                  && docEntries.Contains(movement.CreatedBy.Value)
            select new TransferBinRow(
                movement.CreatedBy!.Value,
                movement.DocLineNum ?? 0,
                journal.InOrOut == BeasBinOut,
                journal.BinCode,
                null,
                journal.BatchNumber);

    /// <summary>
    /// Accounts of a journal entry's lines, matched case-insensitively by their lower-cased
    /// codes and projected to GlAccountDto.
    /// </summary>
    internal IQueryable<Models.Account.GlAccountDto> BuildJournalAccountsQuery(List<string> lowerCaseCodes)
        => GlAccountsService.Project(
            beasContext,
            beasContext.GlAccounts
                .AsNoTracking()
                .Where(a => a.AcctCode != null && lowerCaseCodes.Contains(a.AcctCode.ToLower())));

    /// <summary>
    /// Shows the code a user recognises for a posted account. With no matching account the posted
    /// code is shown as it was posted. For accounts whose code starts with "_SYS" (any case), the
    /// display code is shown instead, but only when it is not blank.
    /// </summary>
    internal static string JournalAccountDisplay(string postedAccount, GlAccountDto? account)
    {
        if (account == null)
            return postedAccount;

        return account.AcctCode.StartsWith("_SYS", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(account.DisplayCode)
            ? account.DisplayCode
            : account.AcctCode;
    }
    /// <summary>
    /// The position's beas_journal lines, newest first.
    /// </summary>
    internal IQueryable<WorkOrderPositionBeasJournalDto> BuildBeasJournalQuery(int docEntry, int lineNumber)
        => beasContext.BeasJournals
            .AsNoTracking()
            .Where(j => j.DocEntryRef == docEntry && j.PositionId == lineNumber)
            .OrderByDescending(j => j.DocEntry)
            .Select(j => new WorkOrderPositionBeasJournalDto
            {
                DocEntry     = j.DocEntry,
                DocDate      = j.DocDate,
                Type         = j.Type,
                SubType      = j.UserField1,
                PosId        = j.PosId,
                TransactionId = j.TransactionId,
            });
    /// <summary>
    /// A null uid returns null without a query. An unknown uid also returns null.
    /// </summary>
    public async Task<string?> GetTaskNumberAsync(int? projectTaskUid)
    {
        if (!projectTaskUid.HasValue)
            return null;

        return await beasContext.ProjectTasks
            .AsNoTracking()
            .Where(l => l.Prjuid == projectTaskUid)
            .Select(l => l.Task)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Returns the first candidate that is not null, empty or whitespace, or null when there is
    /// none.
    /// </summary>
    private static string? FirstNonBlank(params string?[] candidates)
        => candidates.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c));

    /// <summary>
    /// Uses the work order of the position itself, with refuseSchema off.
    /// </summary>
    public Task<WorkOrderPositionDto> ApplyItemDefaultsAsync(
        WorkOrderPositionDto dto, CancellationToken ct = default)
        => ApplyItemDefaultsAsync(dto, dto.DocEntry, refuseSchema: false, ct);

    /// <summary>
    /// Fills the WIP and variance accounts that are still blank from the accounts resolved
    /// for the item, warehouse, G/L method and item group.
    /// </summary>
    private async Task ApplyWipAccountsAsync(
        WorkOrderPositionDto dto, string? itemGlMethod, short? itemGroupCode, CancellationToken ct)
    {
        // The accounts are resolved only when at least one of the two is blank. Values already on
        // the position are never overwritten.
        if (!string.IsNullOrWhiteSpace(dto.AccountWip) && !string.IsNullOrWhiteSpace(dto.AccountVariance))
            return;

        var resolved = await WorkOrderWipAccounts.ResolveAsync(
            beasContext, dto.ItemCode, dto.WarehouseCode, itemGlMethod, itemGroupCode, ct);
        string? wip = resolved.Account;
        string? variance = resolved.VarianceAccount;

        if (string.IsNullOrWhiteSpace(dto.AccountWip))
            dto.AccountWip = wip;
        if (string.IsNullOrWhiteSpace(dto.AccountVariance))
            dto.AccountVariance = variance;
    }

    /// <summary>
    /// Quantity/UOM changed: the quality plan resolves from item + customer + planned quantity +
    /// version - the customer read off the header's work order. A newly found plan re-resolves
    /// the default warehouse.
    /// </summary>
    public async Task<WorkOrderPositionDto> ApplyQuantityDefaultsAsync(
        WorkOrderPositionDto dto, CancellationToken ct = default)
    {
        // Without an item code no plan can be found, so the position is returned unchanged.
        var itemCode = dto.ItemCode?.Trim() ?? "";
        if (itemCode == "")
            return dto;

        var docEntry = dto.DocEntry;
        // A missing work order or a null customer becomes an empty string, so plan lookup and
        // warehouse resolution always receive a non-null customer.
        var customer = (await beasContext.WorkOrders.AsNoTracking()
                .Where(w => w.DocEntry == docEntry)
                .Select(w => w.CustomerId)
                .FirstOrDefaultAsync(ct) ?? "").Trim();
        var project = (dto.Project ?? "").Trim();

        var previousPlan = dto.QcInspectionPlanId?.Trim() ?? "";
        var previousWarehouse = dto.WarehouseCode?.Trim() ?? "";

        var cutoff = await WorkOrderQcInspectionPlan.FindAsync(
            beasContext, itemCode, customer, dto.QuantityPlanned ?? 0m, dto.Version?.Trim() ?? "", ct);
        // An empty result from the plan lookup clears the plan to null rather than leaving an
        // empty string on the position.
        dto.QcInspectionPlanId = cutoff == "" ? null : cutoff;

        // The warehouse is re-resolved only when a plan is found now and there was none before.
        // Changing from one plan to another keeps the current warehouse, and losing the plan
        // leaves the warehouse as it was.
        if (cutoff != "" && previousPlan == "")
            dto.WarehouseCode = await ResolveWarehouseForPositionAsync(itemCode, previousWarehouse, customer, project, ct);

        return dto;
    }

    /// <summary>
    /// Null counts as valid. Only a value below zero is rejected, with the field name in the
    /// message.
    /// </summary>
    private static void EnsureNotNegative(decimal? value, string fieldName)
    {
        if (value.HasValue && value.Value < 0)
            throw new ArgumentException($"{fieldName} must not be negative.");
    }
}
