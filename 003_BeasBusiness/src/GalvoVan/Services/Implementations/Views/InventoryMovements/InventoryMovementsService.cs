using BeasBusiness.Data;
using BeasBusiness.Models.StockMovement;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Others.Utils;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Views.InventoryMovements
{
	public partial class InventoryMovementsService : IInventoryMovementsRepository
	{
		private readonly BeasDbContext db;
		private readonly TenantProvider tenantProvider;
		private readonly ILogger<InventoryMovementsService> logger;

		private const int ReceiptPricesMax = 500;

		private static readonly ExpressionFilterMap<StockMovementDto> GridMap =
			new ExpressionFilterMap<StockMovementDto>()
				.Text("baseRef",        x => x.BaseRef)
				.Number("docLineNum",   x => x.DocLineNum)
				.Date("docDate",        x => x.DocDate)
				.Number("docNum",       x => x.DocNum)
				.Text("itemCode",       x => x.ItemCode)
				.Text("description",    x => x.Description)
				.Text("warehouse",      x => x.Warehouse)
				.Number("inQty",        x => x.InQty)
				.Number("outQty",       x => x.OutQty)
				.Number("price",        x => x.Price)
				.Text("currency",       x => x.Currency)
				.Number("transType",    x => x.TransType)
				.Number("transNum",     x => x.TransNum)
				.Text("cardName",       x => x.CardName)
				.Text("cardCode",       x => x.CardCode)
				.Text("distNumber",     x => x.DistNumber)
				.Text("projectCode",    x => x.ProjectCode)
				.Number("calcPrice",    x => x.CalcPrice)
				.Text("userName",       x => x.UserName)
				.Text("stationName",    x => x.StationName)
				.Text("personDisplayName", x => x.PersonDisplayName)
				.Text("binLocation",    x => x.BinLocation)
				.Text("jrnlMemo",       x => x.JrnlMemo)
				.Text("ref1",           x => x.Ref1)
				.Text("ref2",           x => x.Ref2)
				.Text("comments",       x => x.Comments)
				.Number("invPLPrice",   x => x.InvPLPrice)
				.Text("invPLCurrency",  x => x.InvPLCurrency)
				.Number("calcInQty",    x => x.CalcInQty)
				.Number("calcOutQty",   x => x.CalcOutQty)
				.Text("invntryUom",     x => x.InvntryUom)
				.Text("mnfSerial",      x => x.MnfSerial)
				.Text("lotNumber",      x => x.LotNumber)
				.Text("mainCurrency",   x => x.MainCurrency)
				.Text("personId",       x => x.PersonId);

		public InventoryMovementsService(BeasDbContext beasContext, TenantProvider tenantProvider, ILogger<InventoryMovementsService> logger)
		{
			this.db = beasContext;
			this.tenantProvider = tenantProvider;
			this.logger = logger;
		}

		public async Task<StockMovementResponseDto> GetMovements(StockMovementQueryDto query, CancellationToken cancellationToken)
		{
			// The page size is capped at ReceiptPricesMax (500), so a larger MaxToShow still
			// returns at most 500 rows.
			query.MaxToShow = Math.Min(query.MaxToShow, ReceiptPricesMax);
			query.Normalize();

			string[]? itemCodes = string.IsNullOrWhiteSpace(query.ItemCodes)
				? null
				: query.ItemCodes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

			string mainCurrency = await LoadMainCurrencyAsync(cancellationToken);

			IQueryable<StockMovementDto> sapLines = BuildSapQuery(itemCodes, query.BatchSerial, query.Warehouse, query.DateFrom, query.DateTo, mainCurrency);
			// With a batch or serial given, only ERP postings are queried, because the
			// production-side query takes no batch or serial argument. Otherwise both sources are
			// built with the same item, warehouse and date filters.
			IQueryable<StockMovementDto> beasLines = string.IsNullOrWhiteSpace(query.BatchSerial)
				? BuildBeasQuery(itemCodes, query.Warehouse, query.DateFrom, query.DateTo, mainCurrency)
				: sapLines;

			// Concat keeps duplicates, so a movement present in both sources shows twice.
			IQueryable<StockMovementDto> union = string.IsNullOrWhiteSpace(query.BatchSerial)
				? sapLines.Concat(beasLines)
				: beasLines;

			JsonElement? filterRoot = Formatters.MergeJsonArrays(query.Filter, query.PageFilters);
			union = Formatters.BuildFilter(union, filterRoot, GridMap);

			// The count is taken after filtering but before sorting and paging, so TotalCount is
			// every matching row, not just this page.
			int totalCount = await union.CountAsync(cancellationToken);

			IQueryable<StockMovementDto> sorted = Formatters.BuildSort(union, query.Sort, GridMap);
			// With no sort given, the default is newest document date first, so paging has an
			// order to follow.
			if (query.Sort == null || query.Sort.Count == 0)
				sorted = sorted.OrderByDescending(x => x.DocDate);

			// Page numbers start at 1: page 3 with 50 rows per page skips 100 rows.
			int skip = (query.Page - 1) * query.MaxToShow;
			List<StockMovementDto> results = await sorted.Skip(skip).Take(query.MaxToShow).ToListAsync(cancellationToken);

			return new StockMovementResponseDto { Results = results, TotalCount = totalCount };
		}

		public async Task<List<StockMovementReceiptPriceDto>> GetReceiptPrices(string itemCode, CancellationToken cancellationToken)
		{
			string mainCurrency = await LoadMainCurrencyAsync(cancellationToken);

			IQueryable<StockMovementDto> query = BuildSapQuery([itemCode], null, null, null, null, mainCurrency);

			// Only incoming lines with a positive price are kept. The price must be either the
			// price-list one or the document one, in the main currency or with a blank currency.
			return await query
				.Where(x => x.InQty > 0 &&
				            ((x.InvPLPrice > 0 && (x.InvPLCurrency == "" || x.InvPLCurrency == mainCurrency)) ||
				             (x.Price > 0 && (x.Currency == "" || x.Currency == mainCurrency))))
				.OrderByDescending(x => x.DocDate)
				.ThenByDescending(x => x.TransNum)
				.ThenBy(x => x.DistNumber)
				.Take(ReceiptPricesMax)
				.Select(x => new StockMovementReceiptPriceDto
				{
					DocDate = x.DocDate,
					InQty = x.InQty,
					Warehouse = x.Warehouse,
					Price = x.Price,
					Currency = x.Currency,
					InvPLPrice = x.InvPLPrice,
					InvPLCurrency = x.InvPLCurrency,
					MainCurrency = x.MainCurrency
				})
				.ToListAsync(cancellationToken);
		}

		/// <summary>
		/// Gives an empty string when there is no company row or its currency is null, so callers
		/// never receive null.
		/// </summary>
		private async Task<string> LoadMainCurrencyAsync(CancellationToken cancellationToken)
		{
			return await db.CompanyInfo.AsNoTracking()
				.Select(x => x.MainCurrency ?? "")
				.FirstOrDefaultAsync(cancellationToken) ?? "";
		}
	}
}
