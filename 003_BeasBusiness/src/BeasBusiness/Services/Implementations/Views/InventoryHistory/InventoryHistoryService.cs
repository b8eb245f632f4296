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
    private readonly BeasDbContext beasContext;
    private readonly ILogger<InventoryHistoryService> logger;

    /// <summary>
    /// Maps grid column keys sent by the client to row expressions. The same map drives both
    /// filtering and sorting, so a key missing here can be neither filtered nor sorted.
    /// </summary>
    private static readonly ExpressionFilterMap<MrpDetailRow> MrpDetailsMap = new()
    {
        ["Art"] = x => x.Art,
        ["Pos"] = x => x.Position,
        ["Art_name"] = x => x.Name,
        ["Info"] = x => x.Info,
        ["Ausg"] = x => x.Outflow,
        ["Balance"] = x => x.Balance,
        ["Bezad"] = x => x.Date,
        ["Eing"] = x => x.Inflow,
        ["Ltable"] = x => x.TableRef,
        ["Lbstd"] = x => x.OnHand
    };

    private const string ProductionSourceHeader = "P";
    private const string ProductionSourceComponent = "M";
    private const string ProductionStatusClosed = "Closed";
    private const string ProductionStatusInProgress = "In Progress";
    private const string ProductionStatusOpen = "Open";
    private static readonly ExpressionFilterMap<ProductionOrderRow> ProductionOrdersMap = new()
    {
        ["woPosId"] = x => x.WoId,
        ["OriginatorPosId"] = x => x.PosId,
        ["DocDate"] = x => x.Date
    };

    /// <summary>
    /// Code and name are joined with a space so one filter text can match either part. Null parts
    /// become empty, so code "C100" with no name yields "C100 ".
    /// </summary>
    private static readonly ExpressionFilterMap<SalesOrderRow> SalesOrdersMap = new()
    {
        ["customer"] = x => (x.CardCode ?? "") + " " + (x.CardName ?? ""),
        ["number"] = x => x.PosId,
        ["deliveryDate"] = x => x.Date
    };

    private static readonly ExpressionFilterMap<PurchaseOrderRow> PurchaseOrdersMap = new()
    {
        ["supplier"] = x => (x.CardCode ?? "") + " " + (x.CardName ?? ""),
        ["number"] = x => x.PosId,
        ["deliveryDate"] = x => x.Date
    };

    private static readonly ExpressionFilterMap<TransferRequestRow> TransferRequestsMap = new()
    {
        ["description"] = x => x.Name,
        ["number"] = x => (long?)x.PosId,
        ["date"] = x => x.Date,
        ["warehouseFrom"] = x => (x.WhseFrom ?? "") + " " + (x.WhseFromName ?? ""),
        ["warehouseTo"] = x => (x.WhseTo ?? "") + " " + (x.WhseToName ?? "")
    };

    private static readonly ExpressionFilterMap<WarehouseStockDto> WarehouseStockGridMap = new()
    {
        ["warehouse"] = x => x.Warehouse,
        ["description"] = x => x.WarehouseDescription,
        ["stock"] = x => x.Stock,
        ["blocked"] = x => x.Blocked
    };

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

    /// <summary>
    /// Returns null only when the item itself is not found. The section loads are awaited one after
    /// another because EF Core does not allow concurrent operations on a single DbContext.
    /// </summary>
    public async Task<InventoryHistoryDto?> LoadInventoryHistory(string itemCode, CancellationToken cancellationToken)
    {
        var itemInfo = await GetItemInfo(itemCode, cancellationToken);
        if (itemInfo == null)
        {
            return null;
        }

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
        // Normalize runs before the count and the page query so both see the same filter and
        // paging values. The returned Page and PageSize are read after it, so they reflect the
        // normalized values.
        gridQuery.Normalize();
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
    /// Yields null when no item has this code. The customer fields are always null in this result.
    /// </summary>
    private async Task<ItemInfoCardDto?> GetItemInfo(string itemCode, CancellationToken cancellationToken)
    {
        return await beasContext.Items
            .AsNoTracking()
            .Where(i => i.CodigoItem == itemCode)
            .Select(i => new ItemInfoCardDto
            {
                DefaultSuppCode = i.DefaultSuppCode != null ? i.DefaultSuppCode.Trim() : null,
                DefaultSuppName = i.VendorName != null ? i.VendorName.Trim() : null,
                CustCode = null,
                CustName = null,
                CustPartNo = null
            })
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Only scenarios with a positive Id are listed, in Id order. On any error the failure is
    /// logged and an empty list is returned, so callers cannot tell a failure from having no
    /// scenarios.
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
            logger.LogWarning(ex, "Error loading MRP plans");
            return new List<MrpPlanDto>();
        }
    }

    /// <summary>
    /// Reads the default scenario from the "mrp_std" setup variable. Returns null when the variable
    /// is absent, not an integer, or the query fails.
    /// </summary>
    public async Task<int?> LoadDefaultMrpId(CancellationToken cancellationToken)
    {
        try
        {
            // The stored key is trimmed before comparing, so a padded key still matches.
            var defaultMrpStr = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(s => s.VariableId.Trim() == "mrp_std")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(cancellationToken);

            return int.TryParse(defaultMrpStr?.Trim(), out var id) ? id : null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error loading default MRP ID");
            return null;
        }
    }

    /// <summary>
    /// Null quantities become 0 so the sums below never turn null. For example, a purchase inflow
    /// of 5 and a null production inflow give an Inflow of 5.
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
        // Applies the same filter as the page query but no sort or paging, so the count covers all
        // matching rows.
        var query = BuildMrpDetailsQuery(itemCode, mrpId);
        query = query.BuildFilter(gridQuery.Filter, MrpDetailsMap);
        return await query.CountAsync(cancellationToken);
    }

    private async Task<List<MrpDetailDto>> GetMrpDetailsPage(
        string itemCode,
        int mrpId,
        GridQuery gridQuery,
        CancellationToken cancellationToken
    )
    {
        IQueryable<MrpDetailRow> query = BuildMrpDetailsQuery(itemCode, mrpId);
        query = query.BuildFilter(gridQuery.Filter, MrpDetailsMap);

        if (!string.IsNullOrWhiteSpace(gridQuery.SortColumn))
            query = query.OrderWithMap(gridQuery.SortColumn, gridQuery.SortDirection, MrpDetailsMap);

        query = query
            .Skip(gridQuery.Skip)
            .Take(gridQuery.MaxToShow);

        var rows = await query.ToListAsync(cancellationToken);

        // Stock is the net movement of the row, not the on-hand figure. For example, Inflow 10 and
        // Outflow 4 give a Stock of 6.
        return rows.Select(x => new MrpDetailDto
        {
            Position = x.Position,
            Art = x.Art,
            TableRef = x.TableRef,
            Name = x.Name,
            Info = x.Info,
            OnHand = x.OnHand,
            Stock = x.Inflow - x.Outflow,
            Balance = x.Balance,
            Inflow = x.Inflow,
            Outflow = x.Outflow,
            Date = x.Date
        }).ToList();
    }

    /// <summary>
    /// Returns null when the value is not an integer, so a non-numeric entry adds no condition. A
    /// number matches WoId, WoPosId, or PosId.
    /// </summary>
    private static Expression<Func<ProductionOrderRow, bool>>? BuildWorkOrderFilter(
        string value, string a, string strategy, bool exclude)
    {
        if (!int.TryParse(value, out var num))
        {
            return null;
        }

        Expression<Func<ProductionOrderRow, bool>> predicate = x =>
            x.WoId == num || x.WoPosId == num || (x.PosId > 0 && x.PosId == num);

        if (exclude)
        {
            // The negated body keeps the original parameter. A new parameter would leave the body
            // bound to one the lambda does not declare.
            var param = predicate.Parameters[0];
            var notBody = System.Linq.Expressions.Expression.Not(predicate.Body);
            return System.Linq.Expressions.Expression.Lambda<Func<ProductionOrderRow, bool>>(notBody, param);
        }

        return predicate;
    }

    private async Task<int> GetProductionOrdersTotalCount(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken)
    {
        var query = BuildProductionOrdersQuery(itemCode);
        query = query.BuildFilter(gridQuery.Filter, ProductionOrdersMap);
        return await query.CountAsync(cancellationToken);
    }

    private async Task<List<ProductionOrderSummaryDto>> GetProductionOrdersPage(
        string itemCode,
        GridQuery gridQuery,
        CancellationToken cancellationToken
    )
    {
        var query = BuildProductionOrdersQuery(itemCode);
        query = query.BuildFilter(gridQuery.Filter, ProductionOrdersMap);

        if (!string.IsNullOrWhiteSpace(gridQuery.SortColumn))
            query = query.OrderWithMap(gridQuery.SortColumn, gridQuery.SortDirection, ProductionOrdersMap);

        query = query
            .Skip(gridQuery.Skip)
            .Take(gridQuery.MaxToShow);

        var rows = await query.ToListAsync(cancellationToken);
        // Only positive source ids from the current page are collected, once each. This lets
        // document numbers be looked up in one batch for the page instead of once per row.
        var sourcePosIds = rows
            .Select(x => x.SourcePosId)
            .Where(id => id > 0)
            .Distinct()
            .ToList();
        var docNumbersBySourcePosId = await LoadProductionOrderDocNumbers(sourcePosIds, cancellationToken);

        return rows.Select(x =>
        {
            var type = MapProductionOrderType(x);
            return new ProductionOrderSummaryDto
            {
                Type = type,
                WoId = x.WoId,
                PosId = x.PosId,
                SourceDocNum = GetSourceDocNum(x, docNumbersBySourcePosId),
                Warehouse = x.Warehouse != null ? x.Warehouse.Trim() : null,
                Description = x.Description != null ? x.Description.Trim() : null,
                Remaining = x.Remaining,
                DocState = x.DocState,
                DisplayStatus = string.IsNullOrWhiteSpace(x.DocState) ? ProductionStatusOpen : ProductionStatusInProgress,
                Date = x.Date
            };
        }).ToList();
    }
}
