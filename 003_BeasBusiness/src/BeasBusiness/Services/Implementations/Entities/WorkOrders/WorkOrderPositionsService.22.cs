/*
 * Private helpers of the work-order position service that keep positions and their header
 * consistent. The header's item is aligned with the lowest-numbered position, saving only on
 * change. A missing position key raises KeyNotFoundException. A single position is loaded with its
 * document entries and project task number filled in. Unset position fields are filled from the
 * item master, with company-setup lookups for schema and warehouse, before the WIP-account step.
 */
using System.Data;
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    private static readonly TimeSpan QuantityFollowUpBudget = TimeSpan.FromSeconds(20);

    // Keeps the work-order header's `Item` (classic `ORDR.ItemCode`) in step with the
    // position list: the header item follows the position with the lowest LineNumber.
    private async Task SyncHeaderItemCodeAsync(int docEntry, WorkOrderDB header, CancellationToken ct = default)
    {
        var firstItemCode = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(x => x.DocEntry == docEntry)
            .OrderBy(x => x.LineNumber)
            .Select(x => x.ItemCode)
            .FirstOrDefaultAsync(ct);

        // A work order without positions keeps its header item, and an equal value skips the save
        // round trip.
        if (firstItemCode is null || firstItemCode == header.Item) return;

        header.Item = firstItemCode;
        // SaveChangesAsync commits every pending change tracked by beasContext, not only this
        // header edit.
        await beasContext.SaveChangesAsync(ct);
    }

    private async Task EnsureExistsAsync(int docEntry, int lineNumber)
    {
        // AnyAsync tests existence without materialising the row.
        var exists = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .AnyAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber);

        if (!exists)
            throw new KeyNotFoundException(
                $"WorkOrderPosition with DocEntry '{docEntry}' and LineNumber '{lineNumber}' not found.");
    }

    private async Task<WorkOrderPositionDto> ReadPositionAsync(int docEntry, int lineNumber)
    {
        // FirstAsync throws InvalidOperationException when no row matches, unlike the
        // KeyNotFoundException from EnsureExistsAsync.
        var position = await Get()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .FirstAsync();

        // These fields are filled after the query, so each read parses Documents and resolves the
        // task number from ProjectTaskUid.
        position.DocumentEntries = WorkOrderPositionDocumentsCodec.Parse(position.Documents);
        position.ProjectTask = await GetTaskNumberAsync(position.ProjectTaskUid);
        return position;
    }

    // Fills the position's empty fields from the item master and the company setup.
    private async Task<WorkOrderPositionDto> ApplyItemDefaultsAsync(WorkOrderPositionDto dto, CancellationToken ct = default)
    {
        // Without an item code, or when the code matches no item, the DTO comes back unchanged.
        if (string.IsNullOrWhiteSpace(dto.ItemCode)) return dto;

        var item = await beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == dto.ItemCode)
            .Select(i => new
            {
                i.ItemName,
                i.IVersionCode,
                i.DrawingNumber,
                i.DinStandard,
                i.MaterialGroupCode,
                i.MatchCode,
                i.RawMaterialCode,
                i.CalculationSchemaCode,
                i.ProductionUoM,
                i.InventoryUoMCode,
                i.DefaultWarehouse,
                i.SetGlAccountsBy,
                i.ItemsGroupCode
            })
            .FirstOrDefaultAsync(ct);

        if (item is null) return dto;

        dto.ItemName = Coalesce(dto.ItemName, item.ItemName, 100);
        dto.Version = Coalesce(dto.Version, item.IVersionCode, FallbackLineNumberStep);
        dto.DrawingNumber = Coalesce(dto.DrawingNumber, item.DrawingNumber, 50);
        // ??= replaces only null, so an empty string set by the caller is kept.
        dto.Din ??= item.DinStandard;
        dto.GroupCode ??= item.MaterialGroupCode;
        dto.MatchCode ??= item.MatchCode;
        dto.RawMaterialId ??= item.RawMaterialCode;
        dto.SchemaId ??= item.CalculationSchemaCode;

        // Schema order is caller, then item, then company setup, then DefaultCalculationSchema.
        // This check also catches blank values that ??= let through.
        if (string.IsNullOrWhiteSpace(dto.SchemaId))
        {
            var setupSchema = await ReadCompanySetupAsync("kalk_schema", ct);
            dto.SchemaId = FirstNonBlank(new[] { setupSchema?.Trim(), DefaultCalculationSchema });
        }

        dto.UnitOfMeasure ??= item.ProductionUoM;
        dto.StockUnitOfMeasure ??= item.InventoryUoMCode;
        dto.RoutingId ??= dto.ItemCode;
        dto.StlItemCode ??= dto.ItemCode;

        // Warehouse order is caller, then company setup, then item default. Only null triggers the
        // setup lookup, but an empty result from either source falls through to DefaultWarehouse.
        if (dto.WarehouseCode is null)
        {
            var setupWarehouse = await ReadCompanySetupAsync("mw_fertzugangwhscode", ct);
            dto.WarehouseCode = setupWarehouse?.Trim();
        }

        if (string.IsNullOrEmpty(dto.WarehouseCode))
            dto.WarehouseCode = item.DefaultWarehouse;

        // This runs last so the account step receives the fully defaulted DTO.
        await ApplyWipAccountsAsync(dto, item.SetGlAccountsBy, item.ItemsGroupCode, ct);
        return dto;
    }
}
