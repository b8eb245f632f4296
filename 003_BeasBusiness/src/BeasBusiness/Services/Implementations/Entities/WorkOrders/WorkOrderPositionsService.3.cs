using BeasBusiness.Api.Requests.Entities.BPs;
using BeasBusiness.Api.Requests.Entities.Items;
using BeasBusiness.Api.Requests.Entities.References;
using BeasBusiness.Api.Requests.Entities.WorkOrders;
using BeasBusiness.Api.Responses;
using BeasBusiness.Api.Responses.BPs;
using BeasBusiness.Api.Responses.Entities.Items;
using BeasBusiness.Api.Responses.Entities.References;
using BeasBusiness.Api.Responses.Entities.WorkOrders;
using BeasBusiness.Applications.Nester;
using BeasBusiness.Data;
using BeasBusiness.Exceptions;
using BeasBusiness.Extensions;
using BeasBusiness.Generators.Filters;
using BeasBusiness.Generators.OrderBy;
using BeasBusiness.Models.Base;
using BeasBusiness.Models.Delivery;
using BeasBusiness.Models.Invoice;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Services.Applications.Nester;
using BeasBusiness.Services.Domains.BPs;
using BeasBusiness.Services.Domains.Items;
using BeasBusiness.Services.Domains.ReferenceServices;
using BeasBusiness.Services.Implementations.BPs;
using BeasBusiness.Services.Implementations.Entities.Documents;
using BeasBusiness.Services.Implementations.Entities.Items;
using BeasBusiness.Services.Implementations.Entities.Tasks;
using BeasBusiness.Services.Implementations.Entities.WorkOrders.PartsMappings;
using BeasBusiness.Services.Implementations.Localization;
using BeasBusiness.Services.Implementations.References;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Entities.Documents;
using BeasBusiness.Services.Repositories.Entities.WorkOrders;
using BeasBusiness.Services.Repositories.Localization;
using BeasBusiness.Services.Repositories.References;
using BeasBusiness.Utilities.Hana;
using BeasBusiness.Utilities.Json;
using BeasBusiness.Utilities.Units.UnitsConverters;
using BeasJoins.Entities.Items;
using BeasJoins.Entities.SalesOrder;
using BeasJoins.Entities.WorkOrder;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using static BeasBusiness.Exceptions.Common.CommonExceptions;
using UiLangCookieOpts = BeasBusiness.Services.Implementations.Localization.BeasLocalizationConstants.CookieOptions;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService: IWorkOrderPositionsRepository
    {
        /// <summary>
        /// Lists every line of the given reserve invoices with its open quantity. No filter on
        /// OpenInvQty, so fully delivered lines still appear with zero. No ordering is applied;
        /// callers that need a stable order must add one. An empty baseEntries yields no rows.
        /// </summary>
        internal IQueryable<DemandDocumentRow> BuildReserveInvoiceDemandLinesQuery(IReadOnlyCollection<int> baseEntries)
        {
            // AsNoTracking on both sides keeps the rows read-only and out of the change tracker;
            // the query is only projected, never saved.
            return beasContext.Invoices.AsNoTracking()
               .Join(
                   beasContext.InvoiceLines.AsNoTracking(),
                   invoice => invoice.DocEntry,
                   line => line.DocEntry,
                   (invoice, line) => new { invoice, line })
                    .Where(x => baseEntries.Contains(x.invoice.DocEntry))
                    .Select(x => new DemandDocumentRow(
                        x.invoice.DocEntry,
                        x.line.LineNum,
                        x.invoice.DocNum,
                        x.line.VisOrder,
                        x.invoice.CardCode,
                        x.invoice.CardName,
                        x.line.OpenInvQty,
                        x.line.ShipDate));
        }

        /// <summary>
        /// Lists delivery lines whose base document is one of the given entries, restricted to
        /// sales-order or reserve-invoice bases. Newest delivery first, by DocEntry, not DocDate,
        /// so entry order decides ties and backdated documents.
        /// </summary>
        internal IQueryable<DemandDeliveryRow> BuildDemandDeliveriesQuery(IReadOnlyCollection<int> baseEntries)
        {
            // BaseEntry is checked for null before .Value so the filter stays translatable and
            // skips lines without a base document. The BaseType check matters because the same
            // BaseEntry number can belong to different document types; without it, deliveries
            // based on an unrelated document with a matching entry would be counted.
            return beasContext.DeliveryLines
                .AsNoTracking()
                .Join(
                    beasContext.Deliveries.AsNoTracking(),
                    line => line.DocEntry,
                    delivery => delivery.DocEntry,
                    (line, delivery) => new { line, delivery })
                .Where(x =>
                    x.line.BaseEntry != null &&
                    baseEntries.Contains(x.line.BaseEntry.Value) &&
                    (x.line.BaseType == SalesOrderObjectType || x.line.BaseType == ReserveInvoiceObjectType))
                .OrderByDescending(x => x.line.DocEntry)
                .Select(x => new DemandDeliveryRow(
                    x.line.DocEntry,
                    x.line.LineNum,
                    x.delivery.DocNum,
                    x.delivery.DocDate,
                    x.line.WhsCode,
                    x.line.Quantity,
                    x.line.BaseType,
                    x.line.BaseEntry,
                    x.line.BaseLine));
        }
    }
}
