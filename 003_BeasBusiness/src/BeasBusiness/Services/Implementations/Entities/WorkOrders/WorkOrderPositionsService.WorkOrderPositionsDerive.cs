/*
 * Fills empty fields of a work order position from its item's master data and, when the company
 * uses continuous inventory, resets and reapplies its WIP accounts. DeriveFromItemAsync reads one
 * projected item row without tracking, fills only unset fields, resolves the calculation schema
 * and applies WIP accounts through other members of this class. ApplyContinuousInventoryAsync
 * checks a company flag before touching the accounts. Both change the passed dto in place.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService
{
    public async Task<WorkOrderPositionDto> DeriveFromItemAsync(
        WorkOrderPositionDto dto, int? docEntry, bool refuseSchema,
        CancellationToken ct)
    {
        // With no item code, the dto comes back unchanged and nothing is queried.
        if (string.IsNullOrWhiteSpace(dto.ItemCode))
            return dto;

        var item = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == dto.ItemCode)
            .Select(i => new
            {
                i.ItemName, i.IVersionCode, i.DrawingNumber, i.DinStandard,
                i.MaterialGroupCode, i.MatchCode, i.RawMaterialCode,
                i.CalculationSchemaCode, i.ProductionUoM, i.InventoryUoMCode,
                i.DefaultWarehouse, i.SetGlAccountsBy, i.ItemsGroupCode
            })
            .FirstOrDefaultAsync(ct);

        // With no matching item, the schema is still resolved with a null item schema code when
        // refuseSchema is set; otherwise the dto is returned untouched.
        if (item is null && refuseSchema)
            await ResolveCalculationSchemaAsync(dto, docEntry, null, true, ct);

        if (item is not null)
        {
            dto.ItemName = Coalesce(dto.ItemName, item.ItemName, 100);
            dto.Version = Coalesce(dto.Version, item.IVersionCode, FallbackLineNumberStep);
            dto.DrawingNumber = Coalesce(dto.DrawingNumber, item.DrawingNumber, 50);
            // The ??= assignments keep any value the caller already set, so item data only fills
            // nulls.
            dto.Din ??= item.DinStandard;
            dto.GroupCode ??= item.MaterialGroupCode;
            dto.MatchCode ??= item.MatchCode;
            dto.RawMaterialId ??= item.RawMaterialCode;
            await ResolveCalculationSchemaAsync(
                dto, docEntry, item.CalculationSchemaCode,
                refuseSchema, ct);
            dto.UnitOfMeasure ??= item.ProductionUoM;
            dto.StockUnitOfMeasure ??= item.InventoryUoMCode;
            // Routing and parts list default to the item code itself.
            dto.RoutingId ??= dto.ItemCode;
            dto.StlItemCode ??= dto.ItemCode;
            // Warehouse order is the caller's value, then the trimmed company setting, then the
            // item's default; the empty check below also replaces an empty string from either
            // source.
            dto.WarehouseCode ??= (await ReadCompanySetupAsync("mw_fertzugangwhscode", ct))?.Trim();
            if (string.IsNullOrEmpty(dto.WarehouseCode))
                dto.WarehouseCode = item.DefaultWarehouse;
            await ApplyWipAccountsAsync(dto, item.SetGlAccountsBy, item.ItemsGroupCode, ct);
        }
        return dto;
    }

    public async Task ApplyContinuousInventoryAsync(
        WorkOrderPositionDto dto, CancellationToken ct)
    {
        var continuous = await beasContext.CompanyInfo.AsNoTracking()
            .Select(c => c.ContinuousInventory)
            .FirstOrDefaultAsync(ct);
        // Only a value equal to "Y" after trimming goes on; a missing row or any other value
        // leaves the dto as it was.
        if (continuous?.Trim() != "Y")
            return;
        var item = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == dto.ItemCode)
            .Select(i => new { i.SetGlAccountsBy, i.ItemsGroupCode })
            .FirstOrDefaultAsync(ct);
        // Clearing both accounts first means earlier values are not kept if ApplyWipAccountsAsync
        // sets nothing; a missing item passes null codes.
        dto.AccountWip = null;
        dto.AccountVariance = null;
        await ApplyWipAccountsAsync(
            dto, item?.SetGlAccountsBy, item?.ItemsGroupCode, ct);
    }
}
