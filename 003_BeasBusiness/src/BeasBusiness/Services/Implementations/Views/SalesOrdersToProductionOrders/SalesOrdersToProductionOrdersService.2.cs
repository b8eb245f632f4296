using System.Linq.Expressions;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.SalesOrdersToProductionOrders;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using static BeasBusiness.Others.Utils.Formatters;

namespace BeasBusiness.Services.Implementations.Views.SalesOrdersToProductionOrders
{
    /// <summary>
    /// Read-only service that feeds the Sales Orders to production orders tile.
    /// It reads the sales-order and AR-invoice lines and flattens the open links
    /// into one flat, sortable / filterable / groupable row shape.
    /// </summary>
    public partial class SalesOrdersToProductionOrdersService : ISalesOrdersToProductionOrdersRepository
    {
        // Master-data and reservation base types for the sales-order side.
        private const string SoBaseType = "K";
        /// <summary>
        /// The reservation base types are kept apart from the master-data letters because each side
        /// is matched on its own code.
        /// </summary>
        private const string SoReservationBaseType = "17";

        // Master-data and reservation base types for the AR-invoice side.
        private const string InvBaseType = "V";
        private const string InvReservationBaseType = "13";

        private readonly TenantProvider tenantProvider;
        private readonly BeasDbContext beasContext;
        private readonly ILogger<SalesOrdersToProductionOrdersService> logger;

        public SalesOrdersToProductionOrdersService(
            BeasDbContext beasContext,
            TenantProvider tenantProvider,
            ILogger<SalesOrdersToProductionOrdersService> logger)
        {
            this.beasContext = beasContext;
            this.tenantProvider = tenantProvider;
            this.logger = logger;
        }

        #region PUBLIC METHODS

        /// <summary>
        /// Returns one page / sort / filter of open sales-order and AR-invoice
        /// links, optionally narrowed by item, customer, warehouse and date.
        /// </summary>
        public async Task<BeasResults<SalesOrdersToProductionOrdersDto>> LoadGridAsync(
            SalesOrdersToProductionOrdersGridQuery query, CancellationToken ct)
        {
            try
            {
                Settings settings = await ReadSettings(ct);

                string[] itemCodes = SplitCsv(query.ItemCodes);
                string[] cardCodes = SplitCsv(query.CardCode);
                string[] warehouses = SplitCsv(query.Warehouse);

                // Sales-order side.
                IQueryable<SalesOrdersToProductionOrdersDto> soDtos =
                    BuildSalesOrdersQuery(settings, itemCodes, cardCodes, warehouses, query.DateFrom, query.DateTo);

                // AR-invoice side.
                IQueryable<SalesOrdersToProductionOrdersDto> invDtos =
                    BuildArInvoicesQuery(settings, itemCodes, cardCodes, warehouses, query.DateFrom, query.DateTo);

                // Concat keeps duplicates, so a row produced by both sides would appear twice.
                // Both sides project to the same DTO shape so the union can be filtered, counted
                // and paged as one query.
                IQueryable<SalesOrdersToProductionOrdersDto> dtos = soDtos.Concat(invDtos);

                // Only links that still have something left to produce.
                dtos = dtos.Where(r => r.RemainingQty > 0);

                // Filters are applied to the combined rows, so column keys in GridMap must name
                // DTO members that both sides fill.
                dtos = dtos.BuildFilter(query.Filter, GridMap);

                // The count is taken after filtering but before sorting and paging, so TotalCount
                // covers every matching row across both sources, not just the current page.
                int totalCount = await dtos.CountAsync(ct);

                dtos = dtos.BuildSort(query.Sort, GridMap);
                // A requested sort takes the place of this default, so the order within equal sort
                // keys is left to the database in that case.
                if (query.Sort == null || query.Sort.Count == 0)
                {
                    // Deterministic default order so pagination stays stable.
                    dtos = dtos.OrderBy(x => x.DocNum).ThenBy(x => x.Position);
                }

                // Page is 1-based: page 3 with MaxToShow 25 skips 50 rows and returns rows 51 to
                // 75. A page below 1 gives a negative skip.
                int skip = (query.Page - 1) * query.MaxToShow;
                List<SalesOrdersToProductionOrdersDto> rows = await dtos
                    .Skip(skip)
                    .Take(query.MaxToShow)
                    .ToListAsync(ct);

                return new BeasResults<SalesOrdersToProductionOrdersDto>
                {
                    Results = rows,
                    TotalCount = totalCount,
                    Page = query.Page,
                    PageSize = query.MaxToShow
                };
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error loading sales orders to production orders");
                // The exception is logged, then rethrown unchanged so the caller still sees the
                // failure.
                throw;
            }
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Splits a comma-separated filter value into trimmed tokens, or null when empty.
        /// </summary>
        private static string[]? SplitCsv(string? value)
        {
            // Null marks "no filter on this column", so an empty or blank value does not narrow
            // the rows.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // Blank tokens are dropped and the rest trimmed, so "A, ,B," yields ["A","B"]. Input
            // made only of commas yields an empty array rather than null.
            return value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// <summary>
        /// The per-tenant reservation settings, read from the setup table.
        /// </summary>
        internal sealed record Settings(
            string ReservationDisable,
            string AuftrLink,
            string AuftrOrderType);

        /// <summary>
        /// Reads the tenant's reservation settings from the setup table.
        /// Settings live per tenant, so they are read inside the tenant scope.
        /// </summary>
        private async Task<Settings> ReadSettings(CancellationToken ct)
        {
            // Each key is looked up once, and any key with no row falls back to the default set in
            // GetValue.
            string[] keys = ["ResDisable", "AuftrLink", "AuftrOrderType"];

            // The setup table is queried inside the tenant provider's scope, so each tenant reads
            // its own reservation flags.
            List<BeasSysSetupDB> rows = await tenantProvider.Execute(() => beasContext.BeasSysSetup
                .Where(s => s.VariableId != null && keys.Contains(s.VariableId.Trim()))
                .ToListAsync(ct));

            // Only trailing blanks are trimmed here, while the database query trims both ends. A
            // missing key, or one with a null value, falls back to "N".
            string GetValue(string id) => rows
                .FirstOrDefault(s => s.VariableId?.TrimEnd() == id)
                ?.Value?.TrimEnd() ?? "N";

            return new Settings(
                ReservationDisable: GetValue("ResDisable"),
                AuftrLink: GetValue("AuftrLink"),
                AuftrOrderType: GetValue("AuftrOrderType"));
        }

        /// <summary>
        /// Grid map: per-column filter / sort bindings for the
        /// SalesOrdersToProductionOrdersDto.
        /// </summary>
        private static readonly ExpressionFilterMap<SalesOrdersToProductionOrdersDto> GridMap = new ExpressionFilterMap<SalesOrdersToProductionOrdersDto>()
            // Document number - filtered as text, sorted numerically.
            .Text("docNum", x => x.DocNum.ToString())
            .Sort("docNum", x => x.DocNum)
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
        #endregion
    }
}
