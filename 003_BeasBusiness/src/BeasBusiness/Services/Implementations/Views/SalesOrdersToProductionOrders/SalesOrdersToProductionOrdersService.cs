/*
 * Loads one page of the production picklist grid from open sales order lines and open reserve
 * invoice lines. LoadGridAsync reads the settings, turns the comma-separated request filters into
 * arrays and builds one query per document kind. Both queries project into the same DTO shape, so
 * they can be concatenated. The combined query is then filtered on remaining quantity and grid
 * filters, counted, sorted and paged in the database. Every read uses AsNoTracking, so nothing is
 * written back through the context.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.SalesOrdersToProductionOrders;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.SalesOrdersToProductionOrders
{
    /// <summary>
    /// Service for the "Sales orders for production" picklist view.
    ///
    /// Combines the sales order lines and the AR invoice lines into one query, keeps only the rows
    /// with a remaining quantity and applies the grid filter, sort and paging.
    /// </summary>
    public partial class SalesOrdersToProductionOrdersService : ISalesOrdersToProductionOrdersRepository
    {
        /// <summary>
        /// Stamped into Source on sales order rows and matched against the work order position
        /// BaseType when summing planned quantity, so only positions carrying this exact code
        /// reduce a sales order line.
        /// </summary>
        private const string SoBaseType = "K";
        /// <summary>
        /// Plays the same two roles for reserve invoice rows, letting the grid tell the two sources
        /// apart after the Concat.
        /// </summary>
        private const string InvBaseType = "V";
        /// <summary>
        /// Compared with Reservations.BaseType when summing stock already reserved for a sales
        /// order line.
        /// </summary>
        private const string SoReservationBaseType = "17";
        /// <summary>
        /// Reservation BaseType counterpart used by the invoice query.
        /// </summary>
        private const string InvReservationBaseType = "13";

        /// <summary>
        /// Injected but not read by the shown methods of this class.
        /// </summary>
        private readonly TenantProvider tenantProvider;
        private readonly BeasDbContext beasContext;
        private readonly ILogger<SalesOrdersToProductionOrdersService> logger;

        /// <summary>
        /// All three dependencies are stored unchanged; the context is shared by every query this
        /// instance builds.
        /// </summary>
        public SalesOrdersToProductionOrdersService(BeasDbContext beasContext, TenantProvider tenantProvider, ILogger<SalesOrdersToProductionOrdersService> logger)
        {
            this.beasContext = beasContext;
            this.tenantProvider = tenantProvider;
            this.logger = logger;
        }

        /// <summary>Grid filter key to query-expression mapping.</summary>
        private static readonly Formatters.ExpressionFilterMap<SalesOrdersToProductionOrdersDto> GridMap = new Formatters.ExpressionFilterMap<SalesOrdersToProductionOrdersDto>()
            .Text("docNum", x => x.DocNum.ToString())
            .Sort<int>("docNum", x => x.DocNum)
            .Number("docEntry", x => x.DocEntry)
            .Number("lineNum", x => x.LineNum)
            .Number("position", x => x.Position)
            .Text("source", x => x.Source)
            .Text("cardCode", x => x.CardCode)
            .Text("cardName", x => x.CardName)
            .Text("itemCode", x => x.ItemCode)
            .Text("description", x => x.Description)
            .Text("warehouse", x => x.Warehouse)
            .Text("warehouseName", x => x.WarehouseName)
            .Text("uoM", x => x.UoM)
            .Text("version", x => x.Version)
            .Text("project", x => x.Project)
            .Text("shortVariant", x => x.ShortVariant)
            .Text("numAtCard", x => x.NumAtCard)
            .Text("drawingNumber", x => x.DrawingNumber)
            .Text("din", x => x.DIN)
            .Text("matchCode", x => x.MatchCode)
            .Text("rawMaterialCode", x => x.RawMaterialCode)
            .Text("responsiblePerson", x => x.ResponsiblePerson)
            .Text("itemGroupName", x => x.ItemGroupName)
            .Text("orderType", x => x.OrderType)
            .Text("branchName", x => x.BranchName)
            .Text("objType", x => x.ObjType)
            .Number("openQty", x => x.OpenQty)
            .Number("remainingQty", x => x.RemainingQty)
            .Number("gesamtmenge", x => x.Gesamtmenge)
            .Number("quantityFromWarehouse", x => x.QuantityFromWarehouse)
            .Number("onHand", x => x.OnHand)
            .Number("onOrder", x => x.OnOrder)
            .Number("isCommitted", x => x.IsCommitted)
            .Number("orderOnHand", x => x.OrderOnHand)
            .Date("createDate", x => x.CreateDate)
            .Date("shipDate", x => x.ShipDate)
            .Date("requestedDeliveryDate", x => x.RequestedDeliveryDate)
            .Bool("deliveryConfirmed", x => x.DeliveryConfirmed)
            .Bool("productionRelease", x => x.ProductionRelease)
            .Bool("released", x => x.Released);


        /// <inheritdoc />
        public async Task<BeasResults<SalesOrdersToProductionOrdersDto>> LoadGridAsync(SalesOrdersToProductionOrdersGridQuery query, CancellationToken ct)
        {
            try
            {
                // Settings are read first because the reservation switch decides whether each
                // query subtracts reserved stock.
                Settings settings = await ReadSettings(ct);

                // A null array means no filter on that column, while an array restricts rows to
                // its listed values.
                string[] itemCodes = SplitCsv(query.ItemCodes);
                string[] cardCodes = SplitCsv(query.CardCode);
                string[] warehouses = SplitCsv(query.Warehouse);

                var soQuery = BuildSalesOrdersQuery(settings, itemCodes, cardCodes, warehouses, query.DateFrom, query.DateTo);
                var invQuery = BuildArInvoicesQuery(settings, itemCodes, cardCodes, warehouses, query.DateFrom, query.DateTo);
                // Concat keeps both row sets without removing duplicates; the Source column still
                // shows which side a row came from.
                var unionQuery = soQuery.Concat(invQuery);

                // Show only rows that still have quantity to deliver/produce.
                unionQuery = unionQuery.Where(r => r.RemainingQty > 0);

                // Grid filters go through GridMap, so only the keys registered there can address
                // DTO fields.
                unionQuery = Formatters.BuildFilter(unionQuery, query.Filter, GridMap);

                // Counting after filtering but before Skip/Take makes TotalCount the size of the
                // whole filtered result, not of the returned page.
                int documents = await unionQuery.CountAsync(ct);

                var sortedQuery = Formatters.BuildSort(unionQuery, query.Sort, GridMap);
                // With no client sort, rows come back ordered by document number and then by line
                // position, which gives paging a stable order.
                if (query.Sort == null || query.Sort.Count == 0)
                {
                    sortedQuery = sortedQuery.OrderBy(x => x.DocNum).ThenBy(x => x.Position);
                }

                // Page is 1-based: page 1 skips 0 rows, and page 3 with MaxToShow 50 skips 100.
                int rowsToSkip = (query.Page - 1) * query.MaxToShow;
                var rows = await sortedQuery
                    .Skip(rowsToSkip)
                    .Take(query.MaxToShow)
                    .ToListAsync(ct);

                return new BeasResults<SalesOrdersToProductionOrdersDto>
                {
                    Results = rows,
                    TotalCount = documents,
                    Page = query.Page,
                    PageSize = query.MaxToShow,
                };
            }
            catch (Exception ex)
            {
                // Any failure is logged here, including a cancellation, because
                // OperationCanceledException is also caught.
                logger.LogError(ex, "Error loading sales orders to production orders");
                // A bare throw rethrows the original exception with its stack trace, so callers
                // still see the failure.
                throw;
            }
        }

        /// <summary>
        /// Turns a comma-separated request value into trimmed, non-empty parts, or returns null for
        /// a blank value.
        /// </summary>
        private static string[] SplitCsv(string value)
        {
            // Null, empty and whitespace-only input return null, which tells the query builders to
            // skip that filter completely.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // " A, ,B " yields ["A","B"]; a value such as ",," yields an empty array rather than
            // null, which then matches no rows.
            return value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// <summary>Reads the three SAP settings; missing rows default to "N".</summary>
        private async Task<Settings> ReadSettings(CancellationToken ct)
        {
            // Only these three variables are fetched, in one round trip.
            string[] keys = new[] { "BEAS_RES_DISABLE", "BEAS_AUFTR_LINK", "BEAS_AUFTR_ORDERTYP" };
            var rows = await beasContext.BeasSysSetup.AsNoTracking()
                .Where(s => s.VariableId != null && keys.Contains(s.VariableId.Trim())).ToListAsync(ct);

            // Takes the first row whose trimmed id matches and returns its trimmed value; a
            // missing row or null value gives "N".
            string Pick(string id) => rows.FirstOrDefault(s => s.VariableId?.TrimEnd() == id)?.Value?.TrimEnd() ?? "N";

            return new Settings(
                ReservationDisable: Pick("BEAS_RES_DISABLE"),
                AuftrLink: Pick("BEAS_AUFTR_LINK"),
                AuftrOrderType: Pick("BEAS_AUFTR_ORDERTYP"));
        }

        /// <summary>
        /// Open lines of open sales orders. RemainingQty is the open quantity less what
        /// is reserved from stock for the line (unless reservations are disabled) and less what work
        /// order positions based on the line (base type K) already plan.
        /// </summary>
        private IQueryable<SalesOrdersToProductionOrdersDto> BuildSalesOrdersQuery(Settings settings, string[]? itemCodes, string[]? cardCodes,
            string[]? warehouses, DateTime? dateFrom, DateTime? dateTo)
        {
            // Only an exact "Y" disables reservations, so "N", a missing setting and any other
            // value all leave reserved stock subtracted.
            bool reservationsOn = settings.ReservationDisable != "Y";
            // Only lines with status O on headers with status O are candidates; filters are added
            // later only for arguments that were supplied.
            var rows = from h in beasContext.SalesOrders.AsNoTracking()
                       join l in beasContext.SalesOrderLines.AsNoTracking() on h.DocEntry equals l.DocEntry
                       where h.DocStatus == "O" && l.LineStatus == "O"
                       select new { h, l };
            if (itemCodes != null)
                rows = rows.Where(x => itemCodes.Contains(x.l.ItemCode));
            if (cardCodes != null)
                rows = rows.Where(x => cardCodes.Contains(x.h.CardCode));
            if (warehouses != null)
                rows = rows.Where(x => warehouses.Contains(x.l.WhsCode));
            // The date range applies to the line ship date, or to the header due date when the
            // line has none, and this matches the ShipDate shown in the grid.
            if (dateFrom.HasValue)
                rows = rows.Where(x => (x.l.ShipDate ?? x.h.DocDueDate) >= dateFrom.Value.Date);
            // Comparing with midnight of the following day makes dateTo inclusive for the whole
            // day, whatever time of day it carries.
            if (dateTo.HasValue)
                rows = rows.Where(x => (x.l.ShipDate ?? x.h.DocDueDate) < dateTo.Value.Date.AddDays(1));

            // Left joins keep lines that have no matching item or warehouse record; their item and
            // warehouse fields then fall back to the ?? defaults. Reserved and planned quantities
            // are correlated subquery sums, and an empty sum counts as 0.
            return from x in rows
                   join item in beasContext.Items.AsNoTracking() on x.l.ItemCode equals item.ItemCode into items
                   from i in items.DefaultIfEmpty()
                   join warehouse in beasContext.Warehouses.AsNoTracking() on x.l.WhsCode equals warehouse.WhsCode into warehouseRows
                   from w in warehouseRows.DefaultIfEmpty()
                   let reserved = reservationsOn
                       ? beasContext.Reservations.Where(r => r.BaseType == SoReservationBaseType && r.BaseDocEntry == x.l.DocEntry && r.BaseLineNum == x.l.LineNum)
                           .Sum(r => r.Quantity ?? 0)
                       : 0
                   let planned = beasContext.WorkOrdersPositions
                       .Where(p => p.BaseType == SoBaseType && p.BaseEntry == x.l.DocEntry && p.BaseLine == x.l.LineNum)
                       .Sum(p => p.QuantityPlanned ?? 0)
                   select new SalesOrdersToProductionOrdersDto
                   {
                       // RemainingQty example: open 10, reserved 3, planned 4 gives 3. If planned
                       // were 8 the result is -1, and LoadGridAsync drops the row. Position is
                       // VisOrder plus one, or LineNum plus one when VisOrder is null, so the
                       // first line shows as 1. OrderOnHand sums stock for the line's item in the
                       // line's warehouse. DrawingNumber comes from the line field, then the item
                       // field, then "".
                       ObjType = x.h.ObjType ?? "",
                       DocEntry = x.l.DocEntry,
                       LineNum = x.l.LineNum,
                       DocNum = x.h.DocNum ?? 0,
                       CardCode = x.h.CardCode ?? "",
                       CardName = x.h.CardName ?? "",
                       CreateDate = x.h.CreateDate,
                       ItemCode = x.l.ItemCode ?? "",
                       Description = x.l.Dscription ?? "",
                       Warehouse = x.l.WhsCode ?? "",
                       WarehouseName = w.WhsName ?? "",
                       Source = SoBaseType,
                       UoM = i.InventoryUoMCode ?? "",
                       OpenQty = (x.l.OpenQuantity ?? 0),
                       RemainingQty = (x.l.OpenQuantity ?? 0) - reserved - planned,
                       Gesamtmenge = planned,
                       QuantityFromWarehouse = reserved,
                       Version = x.l.UBeasVer ?? "",
                       Project = x.l.Project ?? "",
                       ShipDate = x.l.ShipDate ?? x.h.DocDueDate,
                       RequestedDeliveryDate = x.l.UBeasRequestDel,
                       ShortVariant = x.l.UBeasShortVariant ?? "",
                       DeliveryConfirmed = x.l.UBeasDelConfirm == "Y",
                       Released = x.h.Confirmed == "Y",
                       OnHand = i.OnHand ?? 0,
                       OnOrder = i.OnOrder ?? 0,
                       IsCommitted = i.IsCommitted ?? 0,
                       NumAtCard = x.h.NumAtCard ?? "",
                       Position = (x.l.VisOrder ?? x.l.LineNum) + 1,
                       OrderOnHand = beasContext.ItemWarehouses.Where(s => s.ItemCode == x.l.ItemCode && s.WhsCode == x.l.WhsCode).Sum(s => s.OnHand ?? 0),
                       DrawingNumber = x.l.UBeasZnr ?? i.DrawingNumber ?? ""
                   };
        }

        /// <summary>
        /// Open lines of AR reserve invoices (delivered later, so still to be produced). RemainingQty is the open quantity less what
        /// is reserved from stock for the line (unless reservations are disabled) and less what work
        /// order positions based on the line (base type V) already plan.
        /// </summary>
        private IQueryable<SalesOrdersToProductionOrdersDto> BuildArInvoicesQuery(Settings settings, string[]? itemCodes, string[]? cardCodes,
            string[]? warehouses, DateTime? dateFrom, DateTime? dateTo)
        {
            // The same reservation switch as in the sales order query, so both halves of the union
            // subtract reserved stock under the same condition.
            bool reservationsOn = settings.ReservationDisable != "Y";
            // Header selection differs from the sales order side: headers must be flagged as
            // reserve invoices, and there is no header status check, only open line status.
            var rows = from h in beasContext.Invoices.AsNoTracking()
                       join l in beasContext.InvoiceLines.AsNoTracking() on h.DocEntry equals l.DocEntry
                       where h.ReserveInvoice == "Y" && l.LineStatus == "O"
                       select new { h, l };
            // These filters and the inclusive day-based date range behave exactly as in
            // BuildSalesOrdersQuery, so a request narrows both sources the same way.
            if (itemCodes != null)
                rows = rows.Where(x => itemCodes.Contains(x.l.ItemCode));
            if (cardCodes != null)
                rows = rows.Where(x => cardCodes.Contains(x.h.CardCode));
            if (warehouses != null)
                rows = rows.Where(x => warehouses.Contains(x.l.WhsCode));
            if (dateFrom.HasValue)
                rows = rows.Where(x => (x.l.ShipDate ?? x.h.DocDueDate) >= dateFrom.Value.Date);
            if (dateTo.HasValue)
                rows = rows.Where(x => (x.l.ShipDate ?? x.h.DocDueDate) < dateTo.Value.Date.AddDays(1));

            // Joins and subquery sums mirror the sales order query but use the invoice reservation
            // type and the V work order base type, so planning made against a sales order line
            // never reduces an invoice line.
            return from x in rows
                   join item in beasContext.Items.AsNoTracking() on x.l.ItemCode equals item.ItemCode into items
                   from i in items.DefaultIfEmpty()
                   join warehouse in beasContext.Warehouses.AsNoTracking() on x.l.WhsCode equals warehouse.WhsCode into warehouseRows
                   from w in warehouseRows.DefaultIfEmpty()
                   let reserved = reservationsOn
                       ? beasContext.Reservations.Where(r => r.BaseType == InvReservationBaseType && r.BaseDocEntry == x.l.DocEntry && r.BaseLineNum == x.l.LineNum)
                           .Sum(r => r.Quantity ?? 0)
                       : 0
                   let planned = beasContext.WorkOrdersPositions
                       .Where(p => p.BaseType == InvBaseType && p.BaseEntry == x.l.DocEntry && p.BaseLine == x.l.LineNum)
                       .Sum(p => p.QuantityPlanned ?? 0)
                   select new SalesOrdersToProductionOrdersDto
                   {
                       // This projection must keep the same members in the same order as the sales
                       // order projection for Concat to translate. The open quantity here comes
                       // from the line's OpenQty column, not from OpenQuantity.
                       ObjType = x.h.ObjType ?? "",
                       DocEntry = x.l.DocEntry,
                       LineNum = x.l.LineNum,
                       DocNum = x.h.DocNum ?? 0,
                       CardCode = x.h.CardCode ?? "",
                       CardName = x.h.CardName ?? "",
                       CreateDate = x.h.CreateDate,
                       ItemCode = x.l.ItemCode ?? "",
                       Description = x.l.Dscription ?? "",
                       Warehouse = x.l.WhsCode ?? "",
                       WarehouseName = w.WhsName ?? "",
                       Source = InvBaseType,
                       UoM = i.InventoryUoMCode ?? "",
                       OpenQty = (x.l.OpenQty ?? 0),
                       RemainingQty = (x.l.OpenQty ?? 0) - reserved - planned,
                       Gesamtmenge = planned,
                       QuantityFromWarehouse = reserved,
                       Version = x.l.UBeasVer ?? "",
                       Project = x.l.Project ?? "",
                       ShipDate = x.l.ShipDate ?? x.h.DocDueDate,
                       RequestedDeliveryDate = x.l.UBeasRequestDel,
                       ShortVariant = x.l.UBeasShortVariant ?? "",
                       DeliveryConfirmed = x.l.UBeasDelConfirm == "Y",
                       Released = x.h.Confirmed == "Y",
                       OnHand = i.OnHand ?? 0,
                       OnOrder = i.OnOrder ?? 0,
                       IsCommitted = i.IsCommitted ?? 0,
                       NumAtCard = x.h.NumAtCard ?? "",
                       Position = (x.l.VisOrder ?? x.l.LineNum) + 1,
                       OrderOnHand = beasContext.ItemWarehouses.Where(s => s.ItemCode == x.l.ItemCode && s.WhsCode == x.l.WhsCode).Sum(s => s.OnHand ?? 0),
                       DrawingNumber = x.l.UBeasZnr ?? i.DrawingNumber ?? ""
                   };
        }

        /// <summary>Query side settings value object.</summary>
        internal sealed record Settings(string ReservationDisable, string AuftrLink, string AuftrOrderType);
    }
}
