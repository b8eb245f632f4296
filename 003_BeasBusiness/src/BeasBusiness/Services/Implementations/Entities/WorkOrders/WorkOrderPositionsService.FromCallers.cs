using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

// Written from their callers: ApplyItemDefaultsAsync(dto, docEntry, refuseSchema, ct) is called by
// the interface's ApplyItemDefaultsAsync and by CreateAsync, BuildSerialAllocationsQuery by
// GetSerialReservationsAsync; neither stands in the commit in a form that fits the models.
public partial class WorkOrderPositionsService
{
    /// <summary>
    /// Fills what the item decides on a position: a blank item name and warehouse come from the
    /// item master, the calculation schema is resolved (refuseSchema refuses an item without a
    /// valuation for its standard-cost schema), then the blank WIP and variance accounts.
    /// An unknown or blank item leaves the dto as it is.
    /// </summary>
    private async Task<WorkOrderPositionDto> ApplyItemDefaultsAsync(
        WorkOrderPositionDto dto, int? docEntry, bool refuseSchema, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(dto.ItemCode))
            return dto;

        var itemCode = dto.ItemCode.Trim();
        var item = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => new { i.ItemName, i.DefaultWarehouse, i.SetGlAccountsBy, i.ItemsGroupCode, i.CalculationSchemaCode })
            .FirstOrDefaultAsync(ct);
        if (item is null)
            return dto;

        if (string.IsNullOrWhiteSpace(dto.ItemName))
            dto.ItemName = item.ItemName;
        // The warehouse is set before the accounts, which are looked up by warehouse.
        if (string.IsNullOrWhiteSpace(dto.WarehouseCode))
            dto.WarehouseCode = item.DefaultWarehouse?.Trim();

        await ResolveCalculationSchemaAsync(dto, docEntry, item.CalculationSchemaCode, refuseSchema, ct);
        await ApplyWipAccountsAsync(dto, item.SetGlAccountsBy, item.ItemsGroupCode, ct);
        return dto;
    }

    /// <summary>
    /// The goods issues that took the given serial numbers of the item, newest first.
    /// </summary>
    internal IQueryable<WorkOrderPositionSerialAllocationDto> BuildSerialAllocationsQuery(
        string? itemCode, IReadOnlyCollection<string?> serialNumbers) =>
        from log in beasContext.InventoryTransactionLogs.AsNoTracking()
        join line in beasContext.InventoryTransactionLogLines.AsNoTracking() on log.LogEntry equals line.LogEntry
        join serial in beasContext.SerialNumbers.AsNoTracking()
            on new { line.ItemCode, line.SysNumber } equals new { serial.ItemCode, serial.SysNumber }
        where log.DocType == GoodsIssueObjectType
              && line.ItemCode == itemCode
              && serialNumbers.Contains(serial.DistNumber)
        orderby log.DocEntry descending
        select new WorkOrderPositionSerialAllocationDto
        {
            SerialNumber = serial.DistNumber,
            FromItem = itemCode,
            ItemCode = line.ItemCode,
            IssueDocEntry = log.DocEntry,
            IssueDocNum = log.DocNum,
            IssueDocDate = log.DocDate,
        };
}
