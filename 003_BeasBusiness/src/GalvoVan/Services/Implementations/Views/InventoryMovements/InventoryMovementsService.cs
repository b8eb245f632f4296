/*
 * Lists stock postings for a grid and recent receipt prices for one item. GetMovements caps the
 * page size, turns the comma-separated item codes into an array and reads the company's main
 * currency. It then builds one query over SAP postings and, when no batch or serial number is
 * given, concatenates a second query over BEAS postings shaped into the same StockMovementDto.
 * Client filters and sorts are applied through GridMap, the matches are counted, and one page is
 * fetched. GetReceiptPrices reuses the SAP query for a single item and keeps only priced receipts
 * in the main currency.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasInventoryMovement;
using BeasBusiness.Models.SapInventoryMovement;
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

		/// <summary>
		/// Maps the field names the client sends in filters and sorts to StockMovementDto
		/// properties and their kind (text, number, date); Formatters.BuildFilter and
		/// Formatters.BuildSort both read it.
		/// </summary>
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

		/// <summary>
		/// Capping comes before Normalize, so any adjustment Normalize makes to the page size sees
		/// the already-capped value; for example, a request for 2000 rows becomes 500.
		/// </summary>
		public async Task<StockMovementResponseDto> GetMovements(StockMovementQueryDto query, CancellationToken cancellationToken)
		{
			query.MaxToShow = Math.Min(query.MaxToShow, ReceiptPricesMax);
			query.Normalize();

			// Empty parts and surrounding spaces are dropped, so " A1, ,B2 " yields ["A1","B2"]. A
			// string of only commas yields an empty array rather than null, and that array matches
			// no item.
			string[]? itemCodes = string.IsNullOrWhiteSpace(query.ItemCodes)
				? null
				: query.ItemCodes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

			string mainCurrency = await LoadMainCurrencyAsync(cancellationToken);

			IQueryable<StockMovementDto> sapLines = BuildSapQuery(itemCodes, query.BatchSerial, query.Warehouse, query.DateFrom, query.DateTo, mainCurrency);
			// With a batch or serial number only SAP postings are searched, because only
			// BuildSapQuery narrows by that number; both variables then hold the same query and
			// nothing is concatenated.
			IQueryable<StockMovementDto> beasLines = string.IsNullOrWhiteSpace(query.BatchSerial)
				? BuildBeasQuery(itemCodes, query.Warehouse, query.DateFrom, query.DateTo, mainCurrency)
				: sapLines;

			IQueryable<StockMovementDto> union = string.IsNullOrWhiteSpace(query.BatchSerial)
				? sapLines.Concat(beasLines)
				: beasLines;

			// The grid filter and the page filters are merged into one JSON root, so both sets of
			// conditions apply to every row of the combined query.
			JsonElement? filterRoot = Formatters.MergeJsonArrays(query.Filter, query.PageFilters);
			union = Formatters.BuildFilter(union, filterRoot, GridMap);

			// The count runs after filtering but before sorting and paging, so TotalCount covers
			// every matching row, not just the returned page.
			int totalCount = await union.CountAsync(cancellationToken);

			// When no sort is requested, ordering falls back to newest document date first, which
			// keeps paging consistent between requests.
			IQueryable<StockMovementDto> sorted = Formatters.BuildSort(union, query.Sort, GridMap);
			if (query.Sort == null || query.Sort.Count == 0)
				sorted = sorted.OrderByDescending(x => x.DocDate);

			// Pages are 1-based: page 3 with 50 rows per page skips 100 rows and takes rows 101 to
			// 150.
			int skip = (query.Page - 1) * query.MaxToShow;
			List<StockMovementDto> results = await sorted.Skip(skip).Take(query.MaxToShow).ToListAsync(cancellationToken);

			return new StockMovementResponseDto { Results = results, TotalCount = totalCount };
		}

		/// <summary>
		/// Returns up to ReceiptPricesMax priced receipts for one item, newest first.
		/// </summary>
		public async Task<List<StockMovementReceiptPriceDto>> GetReceiptPrices(string itemCode, CancellationToken cancellationToken)
		{
			string mainCurrency = await LoadMainCurrencyAsync(cancellationToken);

			// Only the item is filtered here: there is no batch, warehouse or date filter, so
			// every SAP posting of the item is considered.
			IQueryable<StockMovementDto> query = BuildSapQuery([itemCode], null, null, null, null, mainCurrency);

			// A row is kept when it is a receipt and carries a positive price in the main
			// currency, taken from either the inventory price or the document price. A blank
			// currency counts as the main currency. Ties on date are broken by transaction number,
			// then by DistNumber, so the order is repeatable.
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
		/// Reads the main currency from the first CompanyInfo row. Both a missing row and a null
		/// column yield "", and every row then carries that value in MainCurrency.
		/// </summary>
		private async Task<string> LoadMainCurrencyAsync(CancellationToken cancellationToken)
		{
			return await db.CompanyInfo.AsNoTracking()
				.Select(x => x.MainCurrency ?? "")
				.FirstOrDefaultAsync(cancellationToken) ?? "";
		}
			/// <summary>
		/// SAP's stock postings (B1_OinmWithBinTransfer), filtered by item, batch or serial number,
		/// warehouse and document date. Only with a batch or serial number do the rows carry it: the
		/// postings are then narrowed to the document lines whose batch or serial log names it.
		/// </summary>
		private IQueryable<StockMovementDto> BuildSapQuery(string[]? itemCodes, string? batchSerial, string? warehouse, DateTime? dateFrom, DateTime? dateTo, string mainCurrency)
		{
			// Each filter is added only when its argument is set. The date bounds are day-based:
			// dateFrom counts from midnight of its day, and dateTo admits every posting up to the
			// midnight that ends its day.
			IQueryable<SapInventoryMovementDB> movements = db.SapInventoryMovements.AsNoTracking();
			if (itemCodes != null) movements = movements.Where(m => itemCodes.Contains(m.ItemCode!));
			if (!string.IsNullOrWhiteSpace(warehouse)) movements = movements.Where(m => m.Warehouse == warehouse);
			if (dateFrom != null) movements = movements.Where(m => m.DocDate >= dateFrom.Value.Date);
			if (dateTo != null) movements = movements.Where(m => m.DocDate < dateTo.Value.Date.AddDays(1));

			// The trimmed number is also copied into DistNumber on every returned row, so the
			// column is empty when no number was given.
			string number = (batchSerial ?? "").Trim();
			if (number.Length > 0)
			{
				// System numbers of batches and of serial numbers with this distribution number
				// are both collected, so the same filter works whether the item is batch- or
				// serial-managed.
				IQueryable<int> batchSystemNumbers = db.BatchNumbers.Where(b => b.DistNumber == number).Select(b => b.SysNumber ?? 0);
				IQueryable<int> serialSystemNumbers = db.SerialNumbers.Where(s => s.DistNumber == number).Select(s => s.SysNumber ?? 0);
				// Finds the document lines whose batch or serial log entries reference one of
				// those system numbers, identified by item, document type, document entry and
				// line.
				var loggedLines =
					from log in db.InventoryTransactionLogs.AsNoTracking()
					join line in db.InventoryTransactionLogLines.AsNoTracking() on log.LogEntry equals line.LogEntry
					where batchSystemNumbers.Contains(line.SysNumber ?? 0) || serialSystemNumbers.Contains(line.SysNumber ?? 0)
					select new { log.ItemCode, log.DocType, log.DocEntry, log.DocLine };
				// A SAP posting is kept when a logged line matches it on item, transaction type,
				// the document entry in CreatedBy, and line number; this stays a subquery, so no
				// posting is repeated by the join.
				movements = movements.Where(m => loggedLines.Any(l => l.ItemCode == m.ItemCode && l.DocType == m.TransType && l.DocEntry == m.CreatedBy && l.DocLine == m.DocLineNum));
			}

			// Item master and SAP user are left-joined, so postings without a matching item or
			// user still appear, with the looked-up fields set to "". Fields SAP does not supply
			// here, such as bin location, person and station, are filled with "".
			return from m in movements
				   from i in db.Items.AsNoTracking().Where(i => i.ItemCode == m.ItemCode).DefaultIfEmpty()
				   from u in db.SapUsers.AsNoTracking().Where(u => u.UserId == m.UserSign).DefaultIfEmpty()
				   select new StockMovementDto
				   {
					   ItemCode = m.ItemCode ?? "",
					   Description = m.Description ?? "",
					   BaseRef = m.BaseRef ?? "",
					   // OINM's CreatedBy holds the entry of the document that posted the line.
					   DocNum = m.CreatedBy ?? 0,
					   DocLineNum = m.DocLineNum,
					   DocDate = m.DocDate,
					   DistNumber = number,
					   MnfSerial = "",
					   LotNumber = "",
					   InQty = m.InQty ?? 0,
					   OutQty = m.OutQty ?? 0,
					   CalcInQty = m.InQty ?? 0,
					   CalcOutQty = m.OutQty ?? 0,
					   Price = m.Price ?? 0,
					   InvPLPrice = m.InvPLPrice ?? 0,
					   CalcPrice = m.CalcPrice ?? 0,
					   Currency = m.Currency ?? "",
					   ProjectCode = m.ProjectCode ?? "",
					   CardName = m.CardName ?? "",
					   CardCode = m.CardCode ?? "",
					   Ref1 = m.Ref1 ?? "",
					   Ref2 = m.Ref2 ?? "",
					   Comments = m.Comments ?? "",
					   JrnlMemo = m.JrnlMemo ?? "",
					   Warehouse = m.Warehouse ?? "",
					   BinLocation = "",
					   InvPLCurrency = m.InvPLCurrency ?? "",
					   MainCurrency = mainCurrency,
					   InvntryUom = i != null ? i.InventoryUoMCode ?? "" : "",
					   TransNum = m.TransNum,
					   TransType = m.TransType,
					   UserName = u != null ? u.UserName ?? "" : "",
					   PersonId = "",
					   PersonDisplayName = "",
					   StationName = "",
					   U_znr = i != null ? i.DrawingNumber ?? "" : "",
					   U_din = "",
					   U_match = i != null ? i.MatchCode ?? "" : "",
					   U_wst_id = ""
				   };
		}

		/// <summary>
		/// BEAS's own stock postings (BEAS_OINM), filtered by item, warehouse and document date;
		/// In0Out1 0 is a receipt, 1 an issue.
		/// </summary>
		private IQueryable<StockMovementDto> BuildBeasQuery(string[]? itemCodes, string? warehouse, DateTime? dateFrom, DateTime? dateTo, string mainCurrency)
		{
			// Applies the same item, warehouse and day-based date filters as BuildSapQuery, so the
			// two halves of the union cover the same range.
			IQueryable<BeasInventoryMovementDB> movements = db.BeasInventoryMovements.AsNoTracking();
			if (itemCodes != null) movements = movements.Where(m => itemCodes.Contains(m.ItemCode!));
			if (!string.IsNullOrWhiteSpace(warehouse)) movements = movements.Where(m => m.Warehouse == warehouse);
			if (dateFrom != null) movements = movements.Where(m => m.DocDate >= dateFrom.Value.Date);
			if (dateTo != null) movements = movements.Where(m => m.DocDate < dateTo.Value.Date.AddDays(1));

			return from m in movements
				   from i in db.Items.AsNoTracking().Where(i => i.ItemCode == m.ItemCode).DefaultIfEmpty()
				   from p in db.Personnel.AsNoTracking().Where(p => p.PersId == m.PersId).DefaultIfEmpty()
				   select new StockMovementDto
				   {
					   // The description comes from the item master, not the posting, so a posting
					   // whose item is missing has an empty description. Quantity is split by
					   // In0Out1, and any other value leaves both in and out at zero. Prices are
					   // zero and currencies empty, so BEAS rows never pass a price filter.
					   ItemCode = m.ItemCode ?? "",
					   Description = i != null ? i.ItemName ?? "" : "",
					   BaseRef = m.BaseRef ?? "",
					   DocNum = 0,
					   DocLineNum = m.DocLineNum ?? 0,
					   DocDate = m.DocDate,
					   DistNumber = "",
					   MnfSerial = "",
					   LotNumber = "",
					   InQty = m.In0Out1 == 0 ? m.Quantity ?? 0 : 0,
					   OutQty = m.In0Out1 == 1 ? m.Quantity ?? 0 : 0,
					   CalcInQty = m.In0Out1 == 0 ? m.Quantity ?? 0 : 0,
					   CalcOutQty = m.In0Out1 == 1 ? m.Quantity ?? 0 : 0,
					   Price = 0,
					   InvPLPrice = 0,
					   CalcPrice = 0,
					   Currency = "",
					   ProjectCode = "",
					   CardName = "",
					   CardCode = "",
					   Ref1 = "",
					   Ref2 = m.Ref2 ?? "",
					   Comments = m.Comments ?? "",
					   JrnlMemo = "",
					   Warehouse = m.Warehouse ?? "",
					   BinLocation = "",
					   InvPLCurrency = "",
					   MainCurrency = mainCurrency,
					   InvntryUom = i != null ? i.InventoryUoMCode ?? "" : "",
					   TransNum = m.TransNum,
					   TransType = m.TransType,
					   UserName = m.ErfUser ?? "",
					   PersonId = m.PersId ?? "",
					   PersonDisplayName = p != null ? p.DisplayName ?? "" : "",
					   StationName = m.StationId ?? "",
					   U_znr = i != null ? i.DrawingNumber ?? "" : "",
					   U_din = "",
					   U_match = i != null ? i.MatchCode ?? "" : "",
					   U_wst_id = ""
				   };
		}
	}
}
