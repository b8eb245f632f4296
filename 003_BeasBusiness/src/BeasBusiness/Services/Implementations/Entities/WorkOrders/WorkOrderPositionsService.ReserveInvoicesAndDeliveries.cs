/*
 * Builds two read-only EF Core queries that link demand documents to their lines and to the
 * deliveries based on them. The first pairs invoice headers with their lines for the given invoice
 * DocEntry values and projects each line into a DemandDocumentRow carrying open quantity and ship
 * date. The second finds delivery lines whose base document is one of the given entries and
 * projects them into DemandDeliveryRow. Both return IQueryable, so SQL runs only when the caller
 * enumerates, and AsNoTracking keeps results out of the context's change tracker.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Delivery;
using BeasBusiness.Models.Invoice;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Services.Implementations.Entities.Items;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService: IWorkOrderPositionsRepository
    {
        /// <summary>
        /// The inner join gives one row per invoice line, so an invoice without lines yields
        /// nothing; an empty baseEntries matches no rows.
        /// </summary>
        internal IQueryable<DemandDocumentRow> BuildReserveInvoiceDemandLinesQuery(IReadOnlyCollection<int> baseEntries)
        {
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
        /// The null check must precede BaseEntry.Value. One entry list serves both base types, so
        /// an entry number existing as both a sales order and a reserve invoice matches deliveries
        /// of either. Rows are newest delivery first, with no set order among lines of one
        /// delivery.
        /// </summary>
        internal IQueryable<DemandDeliveryRow> BuildDemandDeliveriesQuery(IReadOnlyCollection<int> baseEntries)
        {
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
