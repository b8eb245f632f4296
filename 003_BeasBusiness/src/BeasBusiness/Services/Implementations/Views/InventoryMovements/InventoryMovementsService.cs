/*
 * Returns one page of stock movements for a grid, with a total count of matching rows.
 * GetMovements cleans up the paging values and builds a query from BuildSapQuery. It adds
 * BuildBeasQuery's rows only when no batch/serial is given. It then applies the grid's JSON
 * filters and sorting through GridMap, counts the matches and takes the requested page. The
 * company main currency is read once and passed to both query builders.
 */
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.StockMovement;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using static BeasBusiness.Others.Utils.Formatters;

namespace BeasBusiness.Services.Implementations.Views.InventoryMovements;

public partial class InventoryMovementsService : IInventoryMovementsRepository
{
    private readonly BeasDbContext db;
    private readonly TenantProvider tenantProvider;
    private readonly ILogger<InventoryMovementsService> logger;

    /// <summary>
    /// Maps each grid field key to a DTO member and a filter kind. Numeric members are cast to
    /// decimal? so every Number entry has the same type. BuildFilter and BuildSort both use this
    /// map, so a key refers to the same column for filtering and sorting.
    /// </summary>
    private static readonly ExpressionFilterMap<StockMovementDto> GridMap =
        new ExpressionFilterMap<StockMovementDto>()
            .Text("baseRef", x => x.BaseRef)
            .Number("docLineNum", x => (decimal?)x.DocLineNum)
            .Date("docDate", x => x.DocDate)
            .Number("docNum", x => (decimal?)x.DocNum)
            .Text("itemCode", x => x.ItemCode)
            .Text("description", x => x.Description)
            .Text("warehouse", x => x.Warehouse)
            .Number("inQty", x => (decimal?)x.InQty)
            .Number("outQty", x => (decimal?)x.OutQty)
            .Number("price", x => (decimal?)x.Price)
            .Text("currency", x => x.Currency)
            .Number("transType", x => (decimal?)x.TransType)
            .Number("transNum", x => (decimal?)x.TransNum)
            .Text("cardName", x => x.CardName)
            .Text("cardCode", x => x.CardCode)
            .Text("distNumber", x => x.DistNumber)
            .Text("projectCode", x => x.ProjectCode)
            .Number("calcPrice", x => (decimal?)x.CalcPrice)
            .Text("userName", x => x.UserName)
            .Text("stationName", x => x.StationName)
            .Text("personDisplayName", x => x.PersonDisplayName)
            .Text("binLocation", x => x.BinLocation)
            .Text("jrnlMemo", x => x.JrnlMemo)
            .Text("ref1", x => x.Ref1)
            .Text("ref2", x => x.Ref2)
            .Text("comments", x => x.Comments)
            .Number("invPLPrice", x => (decimal?)x.InvPLPrice)
            .Text("invPLCurrency", x => x.InvPLCurrency)
            .Number("calcInQty", x => (decimal?)x.CalcInQty)
            .Number("calcOutQty", x => (decimal?)x.CalcOutQty)
            .Text("invntryUom", x => x.InvntryUom)
            .Text("mnfSerial", x => x.MnfSerial)
            .Text("lotNumber", x => x.LotNumber)
            .Text("mainCurrency", x => x.MainCurrency)
            .Text("personId", x => x.PersonId);

    public InventoryMovementsService(
        BeasDbContext beasContext,
        TenantProvider tenantProvider,
        ILogger<InventoryMovementsService> logger)
    {
        this.db = beasContext;
        this.tenantProvider = tenantProvider;
        this.logger = logger;
    }

    /// <summary>
    /// Writes the clamped Page and MaxToShow back into the caller's query object, so the caller
    /// sees the adjusted values after the call.
    /// </summary>
    public async Task<StockMovementResponseDto> GetMovements(StockMovementQueryDto query, CancellationToken cancellationToken)
    {
        // Clamp page and maxToShow to safe bounds so malformed query strings can't return 0 rows
        // or throw a negative Skip.
        query.Page = Math.Max(query.Page, 1);
        // For example, MaxToShow 0 becomes 1 and MaxToShow 1000 becomes 500.
        query.MaxToShow = Math.Clamp(query.MaxToShow, 1, 500);

        // "1130,2345" -> filter to those item codes; blank -> all items.
        string[]? itemCodes = string.IsNullOrWhiteSpace(query.ItemCodes)
            ? null
            : query.ItemCodes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Main currency is fetched once here and shared by both queries.
        string mainCurrency = await db.CompanyInfo
            .AsNoTracking()
            .Select(x => x.MainCurrency ?? "")
            .FirstOrDefaultAsync(cancellationToken) ?? "";

        // The batch/serial value is passed only to this builder. The other builder receives the
        // same item, warehouse, date and currency inputs.
        IQueryable<StockMovementDto> sap = BuildSapQuery(itemCodes, query.BatchSerial, query.Warehouse, query.DateFrom, query.DateTo, mainCurrency);

        // Serial/batch filter uses the first source only; otherwise return both sources.
        IQueryable<StockMovementDto> union = string.IsNullOrWhiteSpace(query.BatchSerial)
            ? sap.Concat(BuildBeasQuery(itemCodes, query.Warehouse, query.DateFrom, query.DateTo, mainCurrency))
            : sap;

        // Filter and PageFilters are merged into one JSON element, so the grid's filters and the
        // page-level filters go through a single BuildFilter pass.
        JsonElement? merged = Formatters.MergeJsonArrays(query.Filter, query.PageFilters);
        union = Formatters.BuildFilter(union, merged, GridMap);

        // The count runs after filtering but before sorting and paging. TotalCount is therefore
        // every matching row, not just the rows on this page.
        int totalCount = await union.CountAsync(cancellationToken);

        IQueryable<StockMovementDto> sorted = Formatters.BuildSort(union, query.Sort, GridMap);
        // With no sort given, the rows fall back to newest DocDate first. This gives Skip/Take a
        // defined order, so pages stay consistent.
        if (query.Sort == null || query.Sort.Count == 0)
        {
            sorted = sorted.OrderByDescending(x => x.DocDate);
        }

        // For example, Page 3 with MaxToShow 50 gives skip 100, so this call returns rows 101 to
        // 150 of the sorted result.
        int skip = (query.Page - 1) * query.MaxToShow;
        List<StockMovementDto> results = await sorted.Skip(skip).Take(query.MaxToShow).ToListAsync(cancellationToken);

        return new StockMovementResponseDto
        {
            Results = results,
            TotalCount = totalCount
        };
    }
}
