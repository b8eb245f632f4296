/*
 * Builds the inventory-history view for one item code. LoadInventoryHistory returns null when the
 * item is missing; otherwise it collects card data, stock, reservations, consumption, blocked
 * stock and work-order figures into one DTO. Each paged Load method normalizes the grid query,
 * counts the filtered rows, then fetches a page and echoes the normalized page settings. Every
 * query is a no-tracking projection over the one injected BeasDbContext, so filters and counts run
 * in the database and each call is awaited before the next starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.ProductionOrder;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Tenant;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory;

public partial class InventoryHistoryService : IInventoryHistoryRepository
{
    private readonly TenantProvider tenantProvider;
    /// <summary>
    /// One context serves every query in the class; EF Core does not allow overlapping operations
    /// on a single context, which is why all calls here are awaited one after another.
    /// </summary>
    private readonly BeasDbContext beasContext;
    private readonly ILogger<InventoryHistoryService> logger;

    /// <summary>
    /// Source label for rows that produce the item (work order positions); the material rows below
    /// use the "M" label instead.
    /// </summary>
    private const string ProductionSourceHeader = "P";
    private const string ProductionSourceComponent = "M";
    /// <summary>
    /// Status labels written into ProductionOrderRow.Status; only the "In Progress" and "Open"
    /// labels are assigned in the shown queries.
    /// </summary>
    private const string ProductionStatusClosed = "Closed";
    private const string ProductionStatusInProgress = "In Progress";
    private const string ProductionStatusOpen = "Open";

    public InventoryHistoryService(
        BeasDbContext beasContext,
        TenantProvider tenantProvider,
        ILogger<InventoryHistoryService> logger
    )
    {
        this.beasContext = beasContext;
        this.tenantProvider = tenantProvider;
        this.logger = logger;
    }

    public async Task<InventoryHistoryDto?> LoadInventoryHistory(string itemCode, CancellationToken cancellationToken)
    {
        // The item lookup comes first so an unknown code costs one query and yields null without
        // running the five detail loads.
        var itemInfo = await GetItemInfo(itemCode, cancellationToken);
        if (itemInfo == null)
        {
            return null;
        }

        // The detail loads run strictly in sequence because they share the same DbContext.
        var warehouseStock = await GetWarehouseStockSafe(itemCode, cancellationToken);
        var reservations = await GetReservationsSafe(itemCode, cancellationToken);
        var consumptionHistory = await GetConsumptionHistorySafe(itemCode, cancellationToken);
        var blockedStock = await GetBlockedStockSafe(itemCode, cancellationToken);
        var onProduction = await GetOnProductionFromWorkOrdersSafe(itemCode, cancellationToken);

        return new InventoryHistoryDto
        {
            ItemInfo = itemInfo,
            WarehouseStock = warehouseStock,
            Reservations = reservations,
            ConsumptionHistory = consumptionHistory,
            BlockedStock = blockedStock,
            OnProductionFromWorkOrders = onProduction
        };
    }

    public async Task<BeasResults<WarehouseStockDto>> LoadWarehouseStockPaged(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken
    )
    {
        // Normalize must run before counting and paging so both queries, and the Page and PageSize
        // echoed back, use the same settled values.
        gridQuery.Normalize();
        // The total is counted separately from the page so the grid can show the full filtered row
        // count while only one page is materialized.
        var totalCount = await GetWarehouseStockTotalCount(itemCode, gridQuery, cancellationToken);
        var results = await GetWarehouseStockPage(itemCode, gridQuery, cancellationToken);
        return new BeasResults<WarehouseStockDto>
        {
            TotalCount = totalCount,
            Results = results,
            Page = gridQuery.Page,
            PageSize = gridQuery.MaxToShow
        };
    }

    public async Task<BeasResults<ProductionOrderSummaryDto>> LoadProductionOrders(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken
    )
    {
        // Same normalize, count, then page sequence as the warehouse grid, here over the combined
        // work-order rows.
        gridQuery.Normalize();
        var totalCount = await GetProductionOrdersTotalCount(itemCode, gridQuery, cancellationToken);
        var results = await GetProductionOrdersPage(itemCode, gridQuery, cancellationToken);
        return new BeasResults<ProductionOrderSummaryDto>
        {
            TotalCount = totalCount,
            Results = results,
            Page = gridQuery.Page,
            PageSize = gridQuery.MaxToShow
        };
    }

    public async Task<BeasResults<SalesOrderSummaryDto>> LoadSalesOrders(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken
    )
    {
        gridQuery.Normalize();
        var totalCount = await GetSalesOrdersTotalCount(itemCode, gridQuery, cancellationToken);
        var results = await GetSalesOrdersPage(itemCode, gridQuery, cancellationToken);
        return new BeasResults<SalesOrderSummaryDto>
        {
            TotalCount = totalCount,
            Results = results,
            Page = gridQuery.Page,
            PageSize = gridQuery.MaxToShow
        };
    }

    public async Task<BeasResults<PurchaseOrderSummaryDto>> LoadPurchaseOrders(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken
    )
    {
        gridQuery.Normalize();
        var totalCount = await GetPurchaseOrdersTotalCount(itemCode, gridQuery, cancellationToken);
        var results = await GetPurchaseOrdersPage(itemCode, gridQuery, cancellationToken);
        return new BeasResults<PurchaseOrderSummaryDto>
        {
            TotalCount = totalCount,
            Results = results,
            Page = gridQuery.Page,
            PageSize = gridQuery.MaxToShow
        };
    }

    public async Task<BeasResults<TransferRequestSummaryDto>> LoadTransferRequests(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken
    )
    {
        gridQuery.Normalize();
        var totalCount = await GetTransferRequestsTotalCount(itemCode, gridQuery, cancellationToken);
        var results = await GetTransferRequestsPage(itemCode, gridQuery, cancellationToken);
        return new BeasResults<TransferRequestSummaryDto>
        {
            TotalCount = totalCount,
            Results = results,
            Page = gridQuery.Page,
            PageSize = gridQuery.MaxToShow
        };
    }

    public async Task<BeasResults<MrpDetailDto>> LoadMrpDetailsPaged(
        string itemCode,
        int mrpId,
        GridQuery gridQuery,
        CancellationToken cancellationToken
    )
    {
        // Rows are scoped to both the item and the chosen MRP scenario; both count and page
        // receive mrpId.
        gridQuery.Normalize();
        var totalCount = await GetMrpDetailsTotalCount(itemCode, mrpId, gridQuery, cancellationToken);
        var results = await GetMrpDetailsPage(itemCode, mrpId, gridQuery, cancellationToken);
        return new BeasResults<MrpDetailDto>
        {
            TotalCount = totalCount,
            Results = results,
            Page = gridQuery.Page,
            PageSize = gridQuery.MaxToShow
        };
    }


    /// <summary>
    /// Yields null when no item has this code. Available is SAP's on hand - committed + ordered.
    /// </summary>
    private async Task<ItemInfoCardDto?> GetItemInfo(string itemCode, CancellationToken cancellationToken)
    {
        // Trim, the null checks and the ?? defaults sit inside the projection, so they are
        // translated to SQL rather than run in memory. With OnHand 10, IsCommitted 4 and OnOrder
        // 3, Available is 10 - 4 + 3 = 9.
        var info = await beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => new ItemInfoCardDto
            {
                ItemCode = i.ItemCode,
                ItemName = i.ItemName != null ? i.ItemName.Trim() : string.Empty,
                ItemGroup = i.ItemsGroupCode != null ? i.ItemsGroupCode.ToString() : null,
                UnitOfMeasure = i.InventoryUoMCode,
                OnHand = i.OnHand ?? 0,
                OnOrder = i.OnOrder ?? 0,
                Committed = i.IsCommitted ?? 0,
                Available = (i.OnHand ?? 0) - (i.IsCommitted ?? 0) + (i.OnOrder ?? 0),
                MinStock = i.MinLevel ?? 0,
                MaxStock = i.MaxLevel ?? 0,
                ProcurementMethod = i.ProcurementMethod,
                Disposition = i.Disposition,
                ManageBatchNumbers = i.ManageBatchNumbers == "Y",
                ManageSerialNumbers = i.ManageSerialNumbers == "Y",
                PictureName = i.PictureName
            })
            .FirstOrDefaultAsync(cancellationToken);
        // Reserved is filled by a second query only when the item exists; null reservation
        // quantities count as 0.
        if (info != null)
            info.Reserved = await beasContext.Reservations.AsNoTracking()
                .Where(r => r.ItemCode == itemCode)
                .SumAsync(r => r.Quantity ?? 0, cancellationToken);
        return info;
    }

    public async Task<List<MrpPlanDto>> LoadMrpPlans(CancellationToken cancellationToken)
    {
        // Any exception, cancellation included, is logged as a warning and turned into an empty
        // list, so callers never see a failure from this method.
        try
        {
            return await beasContext.MrpScenarios
                .AsNoTracking()
                .Where(s => s.Id > 0)
                .OrderBy(s => s.Id)
                .Select(s => new MrpPlanDto
                {
                    Nr = s.Id,
                    Description = s.Description != null ? s.Description.Trim() : string.Empty,
                    LastCalculation = s.LastCalculation
                })
                .ToListAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error loading MRP plans");
            return new List<MrpPlanDto>();
        }
    }

    public async Task<int?> LoadDefaultMrpId(CancellationToken cancellationToken)
    {
        try
        {
            // The default scenario is read from the setup row whose trimmed VariableId is
            // "mrp_std".
            var defaultMrpStr = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(s => s.VariableId.Trim() == "mrp_std")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(cancellationToken);

            // The value is trimmed before parsing, so " 3 " gives 3. A missing row, a blank value
            // or non-numeric text gives null.
            return int.TryParse(defaultMrpStr?.Trim(), out var id) ? id : null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error loading default MRP ID");
            return null;
        }
    }

    private IQueryable<MrpDetailRow> BuildMrpDetailsQuery(string itemCode, int mrpId)
    {
        // Each MRP detail row folds two inflow and two outflow columns into one figure each.
        // PurchaseInflow 5 with ProductionInflow 2 gives Inflow 7, and a null side counts as 0.
        // Text columns are trimmed, and null stays null.
        return beasContext.MrpDetails
            .AsNoTracking()
            .Where(d => d.ScenarioId == mrpId && d.ItemCode == itemCode)
            .Select(d => new MrpDetailRow
            {
                Position = d.Position,
                Art = d.Art != null ? d.Art.Trim() : null,
                TableRef = d.TableRef != null ? d.TableRef.Trim() : null,
                Name = d.Name != null ? d.Name.Trim() : null,
                Info = d.Info != null ? d.Info.Trim() : null,
                OnHand = d.OnHand ?? 0,
                Inflow = (d.PurchaseInflow ?? 0) + (d.ProductionInflow ?? 0),
                Outflow = (d.SalesDemand ?? 0) + (d.ProductionOutflow ?? 0),
                Balance = d.Balance ?? 0,
                Date = d.Date
            });
    }

    private async Task<int> GetMrpDetailsTotalCount(
        string itemCode,
        int mrpId,
        GridQuery gridQuery,
        CancellationToken cancellationToken)
    {
        // Counts only after the grid filter is applied through MrpDetailsMap, with no paging, so
        // TotalCount reflects every matching row.
        var query = BuildMrpDetailsQuery(itemCode, mrpId);
        query = BuildFilter(query, gridQuery.Filter, MrpDetailsMap);
        return await query.CountAsync(cancellationToken);
    }

    private static Expression<Func<ProductionOrderRow, bool>>? BuildWorkOrderFilter(
        string value, string a, string strategy, bool exclude)
    {
        // Work-order search works on numbers only; non-numeric input returns null instead of a
        // predicate.
        if (!int.TryParse(value, out var num))
        {
            return null;
        }

        Expression<Func<ProductionOrderRow, bool>> predicate = x =>
            x.WoId == num || x.WoPosId == num || (x.PosId > 0 && x.PosId == num);

        if (exclude)
        {
            // The negation reuses the original parameter object, because the body refers to that
            // exact parameter and a new one would leave the lambda unbound.
            var param = predicate.Parameters[0];
            var notBody = Expression.Not(predicate.Body);
            return Expression.Lambda<Func<ProductionOrderRow, bool>>(notBody, param);
        }

        return predicate;
    }

    private async Task<int> GetProductionOrdersTotalCount(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken)
    {
        // The production total uses the same combined position and material query as the page,
        // filtered through ProductionOrdersMap.
        var query = BuildProductionOrdersQuery(itemCode);
        query = BuildFilter(query, gridQuery.Filter, ProductionOrdersMap);
        return await query.CountAsync(cancellationToken);
    }

    /// <summary>
    /// Open work order lines that touch the item: positions that make it (source "P": planned and
    /// made quantity) and material lines that use it (source "M": quantity needed in warehouse
    /// units and quantity booked). A line is "In Progress" once something was made or booked.
    /// </summary>
    private IQueryable<ProductionOrderRow> BuildProductionOrdersQuery(string itemCode)
    {
        // Position rows set PosId to 0 and treat QuantityMade as produced. Made 0 gives "Open",
        // and made 3 gives "In Progress".
        var made = beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => p.ItemCode == itemCode && !p.Closed)
            .Select(p => new ProductionOrderRow
            {
                WoId = p.DocEntry,
                WoPosId = p.LineNumber,
                PosId = 0,
                Source = ProductionSourceHeader,
                Status = (p.QuantityMade ?? 0) > 0 ? ProductionStatusInProgress : ProductionStatusOpen,
                PlannedQty = p.QuantityPlanned,
                ProducedQty = p.QuantityMade ?? 0,
                DueDate = p.DeliveryDate
            });
        // Material rows carry the BOM line id as PosId. Booked quantity stands in for produced
        // quantity, and the planned figure is the total in warehouse units.
        var used = beasContext.WorkOrderMaterials.AsNoTracking()
            .Where(m => m.ItemCode == itemCode && !m.Closed)
            .Select(m => new ProductionOrderRow
            {
                WoId = m.DocEntry,
                WoPosId = m.LineNumber,
                PosId = m.BomLineId,
                Source = ProductionSourceComponent,
                Status = (m.BookedQuantity ?? 0) > 0 ? ProductionStatusInProgress : ProductionStatusOpen,
                PlannedQty = m.TotalQuantityWarehouseUnit,
                ProducedQty = m.BookedQuantity ?? 0,
                DueDate = m.DeliveryDate
            });
        // Concat keeps every row from both sets without removing duplicates, so the result can be
        // filtered and counted as one query.
        return made.Concat(used);
    }

    /// <summary>
    /// One row per warehouse that holds the item (OITW). Production figures come from open work
    /// order lines of that warehouse; Locked is the stock of a warehouse locked for Beas;
    /// Available is on hand - committed + ordered, as SAP counts it.
    /// </summary>
    private IQueryable<WarehouseStockDto> BuildWarehouseStockQuery(string itemCode)
    {
        // Production, reservation and bin figures are correlated subqueries per warehouse row,
        // each limited to the same item and warehouse code.
        return beasContext.ItemWarehouses.AsNoTracking()
            .Where(iw => iw.ItemCode == itemCode)
            .Select(iw => new WarehouseStockDto
            {
                WarehouseCode = iw.WhsCode,
                WarehouseName = iw.Warehouse.WhsName,
                OnHand = iw.OnHand ?? 0,
                OnOrder = iw.OnOrder ?? 0,
                Committed = iw.IsCommitted ?? 0,
                CommittedFromProduction = beasContext.WorkOrderMaterials
                    .Where(m => m.ItemCode == itemCode && m.WarehouseCode == iw.WhsCode && !m.Closed)
                    .Sum(m => (m.TotalQuantityWarehouseUnit ?? 0) - (m.BookedQuantity ?? 0)),
                OnOrderFromProduction = beasContext.WorkOrdersPositions
                    .Where(p => p.ItemCode == itemCode && p.WarehouseCode == iw.WhsCode && !p.Closed)
                    .Sum(p => (p.QuantityPlanned ?? 0) - (p.QuantityMade ?? 0)),
                Reservations = beasContext.Reservations
                    .Where(r => r.ItemCode == itemCode && r.WarehouseCode == iw.WhsCode)
                    .Sum(r => r.Quantity ?? 0),
                Locked = iw.Warehouse.BeasLocked == "Y" ? iw.OnHand ?? 0 : 0,
                Available = (iw.OnHand ?? 0) - (iw.IsCommitted ?? 0) + (iw.OnOrder ?? 0),
                MinStock = iw.MinStock ?? 0,
                MaxStock = iw.MaxStock ?? 0,
                MinOrder = iw.MinOrder ?? 0,
                HasBinLocations = beasContext.BinLocationItems.Any(b => b.ItemCode == itemCode && b.WhsCode == iw.WhsCode)
            });
    }
}
