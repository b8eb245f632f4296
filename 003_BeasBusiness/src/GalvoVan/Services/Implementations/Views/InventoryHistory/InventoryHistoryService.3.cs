/*
 * Reads one item's inventory history from BeasDbContext: the overall snapshot plus paged grids for
 * warehouse stock, production, sales, purchase and transfer documents and MRP detail lines.
 * LoadInventoryHistory looks up the item first and builds the other sections only when the item is
 * found. Each paged loader normalizes the GridQuery and then runs a filtered count and a page
 * fetch. The static filter maps name the row properties that grid filters can match on. The MRP
 * plan and default-plan lookups catch all exceptions, log a warning and return an empty or null
 * result.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Tenant;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory;

public partial class InventoryHistoryService(BeasDbContext beasContext, TenantProvider tenantProvider, ILogger<InventoryHistoryService> logger) : IInventoryHistoryRepository
{
    /// <summary>
    /// The MRP detail grid filters are resolved against these columns in GetMrpDetailsTotalCount.
    /// Date is added through its non-null Value, so filters on it compare the date itself.
    /// </summary>
    private static readonly ExpressionFilterMap<MrpDetailRow> MrpDetailsMap = ExpressionFilterMap<MrpDetailRow>
            .Create()
            .Add(x => x.Position)
            .Add(x => x.Art)
            .Add(x => x.TableRef)
            .Add(x => x.Name)
            .Add(x => x.Info)
            .Add(x => x.OnHand)
            .Add(x => x.Inflow)
            .Add(x => x.Outflow)
            .Add(x => x.Balance)
            .Add(x => x.Date!.Value);

    private const string ProductionSourceHeader = "P";
    private const string ProductionSourceComponent = "M";
    private const string ProductionStatusClosed = "Closed";
    private const string ProductionStatusInProgress = "In Progress";
    private const string ProductionStatusOpen = "Open";

    /// <summary>
    /// Item matches the composed text "code trimmed-name", the same way the column reads. The
    /// work-order column is handled by BuildWorkOrderFilter, so one number can match several id
    /// fields.
    /// </summary>
    private static readonly ExpressionFilterMap<ProductionOrderRow> ProductionOrdersMap =
        ExpressionFilterMap<ProductionOrderRow>
            .Create()
            .Add(x => x.Date!.Value)
            .Add(x => x.ProductionOrderNr)
            .Add(x => x.ProductionNumber)
            .Add(x => x.ItemCode)
            .Add(x => x.Item, x => x.ItemCode + " " + x.ItemName.Trim())
            .Add(x => x.Quantity)
            .Add(x => x.Unit)
            .Add(x => x.Status)
            .Add(x => x.WoId!.Value.ToString(), BuildWorkOrderFilter);

    /// <summary>
    /// Relation and Item are each matched against the code, a space and the trimmed name joined
    /// into one string, so a filter can hit either part or the whole label.
    /// </summary>
    private static readonly ExpressionFilterMap<SalesOrderRow> SalesOrdersMap = ExpressionFilterMap<SalesOrderRow>
        .Create()
        .Add(x => x.Date!.Value)
        .Add(x => x.OrderNumber)
        .Add(x => x.Relation, x => x.RelationCode + " " + x.RelationName.Trim())
        .Add(x => x.ItemCode)
        .Add(x => x.Item, x => x.ItemCode + " " + x.ItemName.Trim())
        .Add(x => x.Quantity)
        .Add(x => x.DeliveredQuantity)
        .Add(x => x.PendingQuantity)
        .Add(x => x.Unit);

    /// <summary>
    /// Uses the same composite Relation and Item matching as the sales map, but with
    /// ReceivedQuantity where sales has DeliveredQuantity.
    /// </summary>
    private static readonly ExpressionFilterMap<PurchaseOrderRow> PurchaseOrdersMap =
        ExpressionFilterMap<PurchaseOrderRow>
            .Create()
            .Add(x => x.Date!.Value)
            .Add(x => x.OrderNumber)
            .Add(x => x.Relation, x => x.RelationCode + " " + x.RelationName.Trim())
            .Add(x => x.ItemCode)
            .Add(x => x.Item, x => x.ItemCode + " " + x.ItemName.Trim())
            .Add(x => x.Quantity)
            .Add(x => x.ReceivedQuantity)
            .Add(x => x.PendingQuantity)
            .Add(x => x.Unit);

    /// <summary>
    /// Warehouse is matched as the code, a space and the trimmed warehouse name, in the same way as
    /// the Item column.
    /// </summary>
    private static readonly ExpressionFilterMap<TransferRequestRow> TransferRequestsMap =
        ExpressionFilterMap<TransferRequestRow>
            .Create()
            .Add(x => x.Date!.Value)
            .Add(x => x.RequestNumber)
            .Add(x => x.ItemCode)
            .Add(x => x.Item, x => x.ItemCode + " " + x.ItemName.Trim())
            .Add(x => x.Quantity)
            .Add(x => x.Warehouse, x => x.WarehouseCode + " " + x.WarehouseName.Trim());

    private static readonly ExpressionFilterMap<WarehouseStockDto> WarehouseStockGridMap;

    /// <summary>
    /// Returns null only when GetItemInfo finds nothing. Any other result carries all six sections.
    /// </summary>
    public async Task<InventoryHistoryDto?> LoadInventoryHistory(string itemCode, CancellationToken cancellationToken)
    {
        var itemInfo = await GetItemInfo(itemCode, cancellationToken);
        if (itemInfo == null)
        {
            return null;
        }

        // The sections are awaited one at a time. An EF Core DbContext does not allow parallel
        // operations, and every helper shares beasContext.
        var warehouseStock = await GetWarehouseStockSafe(itemCode, cancellationToken);
        var reservations = await GetReservationsSafe(itemCode, cancellationToken);
        var consumptionHistory = await GetConsumptionHistorySafe(itemCode, cancellationToken);
        var blockedStock = await GetBlockedStockSafe(itemCode, cancellationToken);
        var onProductionFromWorkOrders = await GetOnProductionFromWorkOrdersSafe(itemCode, cancellationToken);

        return new InventoryHistoryDto
        {
            ItemInfo = itemInfo,
            WarehouseStock = warehouseStock,
            Reservations = reservations,
            ConsumptionHistory = consumptionHistory,
            BlockedStock = blockedStock,
            OnProductionFromWorkOrders = onProductionFromWorkOrders
        };
    }

    /// <summary>
    /// Mutates the caller's GridQuery, so the Page and PageSize returned are the normalized values.
    /// For example, Page 0 and MaxToShow 0 become page 1 of 50. The total count runs as its own
    /// query before the page fetch.
    /// </summary>
    public async Task<BeasResults<WarehouseStockDto>> LoadWarehouseStockPaged(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken)
    {
        gridQuery.Page = Math.Max(gridQuery.Page, 1);
        gridQuery.MaxToShow = gridQuery.MaxToShow < 1 ? 50 : gridQuery.MaxToShow;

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

    /// <summary>
    /// Same normalization and count-then-page sequence as LoadWarehouseStockPaged, applied to
    /// production orders.
    /// </summary>
    public async Task<BeasResults<ProductionOrderSummaryDto>> LoadProductionOrders(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken)
    {
        gridQuery.Page = Math.Max(gridQuery.Page, 1);
        gridQuery.MaxToShow = gridQuery.MaxToShow < 1 ? 50 : gridQuery.MaxToShow;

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

    /// <summary>
    /// Same normalization and count-then-page sequence, applied to sales orders.
    /// </summary>
    public async Task<BeasResults<SalesOrderSummaryDto>> LoadSalesOrders(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken)
    {
        gridQuery.Page = Math.Max(gridQuery.Page, 1);
        gridQuery.MaxToShow = gridQuery.MaxToShow < 1 ? 50 : gridQuery.MaxToShow;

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

    /// <summary>
    /// Same normalization and count-then-page sequence, applied to purchase orders.
    /// </summary>
    public async Task<BeasResults<PurchaseOrderSummaryDto>> LoadPurchaseOrders(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken)
    {
        gridQuery.Page = Math.Max(gridQuery.Page, 1);
        gridQuery.MaxToShow = gridQuery.MaxToShow < 1 ? 50 : gridQuery.MaxToShow;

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

    /// <summary>
    /// Same normalization and count-then-page sequence, applied to transfer requests.
    /// </summary>
    public async Task<BeasResults<TransferRequestSummaryDto>> LoadTransferRequests(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken)
    {
        gridQuery.Page = Math.Max(gridQuery.Page, 1);
        gridQuery.MaxToShow = gridQuery.MaxToShow < 1 ? 50 : gridQuery.MaxToShow;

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

    /// <summary>
    /// Same as the other paged loaders, except that both the count and the page are also limited to
    /// the scenario given by mrpId.
    /// </summary>
    public async Task<BeasResults<MrpDetailDto>> LoadMrpDetailsPaged(string itemCode, int mrpId, GridQuery gridQuery, CancellationToken cancellationToken)
    {
        gridQuery.Page = Math.Max(gridQuery.Page, 1);
        gridQuery.MaxToShow = gridQuery.MaxToShow < 1 ? 50 : gridQuery.MaxToShow;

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
    /// Returns only scenarios with a positive Id, in ascending Id order. A null description becomes
    /// an empty string.
    /// </summary>
    public async Task<List<MrpPlanDto>> LoadMrpPlans(CancellationToken cancellationToken)
    {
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
            // Cancellation is caught here too. A failed or cancelled load returns an empty list,
            // the same result as having no plans.
            logger.LogWarning(ex, "Error loading MRP plans");
            return [];
        }
    }

    public async Task<int?> LoadDefaultMrpId(CancellationToken cancellationToken)
    {
        try
        {
            // VariableId is trimmed inside the query, so a padded key still matches "mrp_std". If
            // several rows match, the one returned depends on the database because no ordering is
            // applied.
            var defaultValue = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(s => s.VariableId.Trim() == "mrp_std")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(cancellationToken);

            // A value of " 3 " yields 3. A missing value or one like "abc" yields null.
            return int.TryParse(defaultValue?.Trim(), out var mrpId) ? mrpId : null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error loading default MRP ID");
            return null;
        }
    }

    /// <summary>
    /// Text fields are trimmed but keep null. Missing amounts count as 0. Inflow is purchase plus
    /// production inflow and Outflow is sales demand plus production outflow. For example,
    /// PurchaseInflow 5 with ProductionInflow null gives Inflow 5.
    /// </summary>
    private IQueryable<MrpDetailRow> BuildMrpDetailsQuery(string itemCode, int mrpId)
    {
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
                OnHand = d.OnHand ?? 0m,
                Inflow = (d.PurchaseInflow ?? 0m) + (d.ProductionInflow ?? 0m),
                Outflow = (d.SalesDemand ?? 0m) + (d.ProductionOutflow ?? 0m),
                Balance = d.Balance ?? 0m,
                Date = d.Date
            });
    }

    /// <summary>
    /// Applies the same MrpDetailsMap filter as the page query, so TotalCount agrees with the
    /// filtered rows being paged.
    /// </summary>
    private async Task<int> GetMrpDetailsTotalCount(string itemCode, int mrpId, GridQuery gridQuery, CancellationToken cancellationToken)
    {
        var query = BuildMrpDetailsQuery(itemCode, mrpId);
        query = query.BuildFilter(gridQuery.Filter, MrpDetailsMap);
        return await query.CountAsync(cancellationToken);
    }

    /// <summary>
    /// The second argument and strategy are not used. A value that does not parse as an int yields
    /// null, so no expression is produced for it.
    /// </summary>
    private static Expression<Func<ProductionOrderRow, bool>>? BuildWorkOrderFilter(string value, string _, string strategy, bool exclude)
    {
        if (!int.TryParse(value, out var parsedWorkOrder))
        {
            return null;
        }

        // A filter of "42" matches rows whose WoId, WoPosId or PosId equals 42.
        Expression<Func<ProductionOrderRow, bool>> filter = x =>
            x.WoId == parsedWorkOrder
            || x.WoPosId == parsedWorkOrder
            || (x.PosId > 0 && x.PosId == parsedWorkOrder);
        // Exclude negates the whole OR body and keeps the original parameters, so the new lambda
        // still binds to the same row variable.
        return exclude
            ? Expression.Lambda<Func<ProductionOrderRow, bool>>(Expression.Not(filter.Body), filter.Parameters)
            : filter;
    }

    /// <summary>
    /// Filters with ProductionOrdersMap, including the work-order rule, before counting, so the
    /// total matches the filtered production rows.
    /// </summary>
    private async Task<int> GetProductionOrdersTotalCount(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken)
    {
        var query = BuildProductionOrdersQuery(itemCode);
        query = query.BuildFilter(gridQuery.Filter, ProductionOrdersMap);
        return await query.CountAsync(cancellationToken);
    }
}
