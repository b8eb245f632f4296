/*
 * Reads open purchase-order lines that can be received and resolves the details needed to receive
 * one of them. ReceivableOrderLines is the shared filter. GetOpenPurchaseOrderLines joins it to
 * order headers to build a picker list. GetPurchaseOrderLineAsync finds a single line, fills gaps
 * from item defaults, and passes the chosen warehouse through ReceiptWarehouseAsync. That method
 * may swap it for a QC warehouse depending on system settings. All reads are no-tracking.
 */
using BeasBusiness.Models.Batch;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.Serial;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions
{
    public partial class InventoryTransactionsService : IInventoryTransactionsRepository
    {
        /// <summary>
        /// A line qualifies if it is open, has an item code, is not drop-ship, and has no
        /// work-order produce quantity; a null drop-ship value counts as "" and a null produce
        /// quantity as 0. Its header must also be open, not cancelled, of the item document type
        /// and confirmed. The query is only composed here and runs when a caller enumerates it.
        /// </summary>
        private IQueryable<PurchaseOrderLineDB> ReceivableOrderLines()
        {
            return beasContext.PurchaseOrderLines.AsNoTracking()
                .Where(l => l.LineStatus == OpenStatus
                            && l.ItemCode != null
                            && (l.DropShip ?? "") != DropShipFlag
                            && (l.WoProduceQuantity ?? 0) == 0
                            && beasContext.PurchaseOrders.Any(o =>
                                o.DocEntry == l.DocEntry && o.DocStatus == OpenStatus
                                                         && o.Canceled != CancelledFlag
                                                         && o.DocType == ItemDocumentType && o.Confirmed == ConfirmedFlag));
        }

        /// <summary>
        /// The receivable purchase-order lines for the open-PO picker, with the order's header
        /// fields; LineNumber is the 1-based line shown to users.
        /// </summary>
        public IQueryable<OpenPurchaseOrderLineDto> GetOpenPurchaseOrderLines()
        {
            return ReceivableOrderLines()
                .Join(
                    beasContext.PurchaseOrders.AsNoTracking(),
                    line => line.DocEntry,
                    order => order.DocEntry,
                    (line, order) => new OpenPurchaseOrderLineDto
                    {
                        DocEntry = line.DocEntry,
                        LineNum = line.LineNum,
                        DocNum = order.DocNum,
                        LineNumber = line.VisOrder + 1,
                        CardCode = order.CardCode,
                        CardName = order.CardName,
                        VendorReference = order.NumAtCard,
                        DrawingNumber = line.DrawingNumber,
                        ItemCode = line.ItemCode,
                        ItemDescription = line.ItemDescription,
                        OpenQuantity = line.OpenQuantity,
                        UoM = line.UnitMeasure,
                        WarehouseCode = line.WarehouseCode,
                        ShipDate = line.ShipDate
                    });
        }

        public async Task<PurchaseOrderLineInfoDto> GetPurchaseOrderLineAsync(int docNum, int lineNumber, CancellationToken ct = default)
        {
            var visOrder = lineNumber - 1;

            // Several receivable orders can share one DocNum, so sorting by DocEntry descending
            // makes FirstOrDefault pick the one with the highest DocEntry.
            var header = await ReceivableOrderLines()
                .Join(
                    beasContext.PurchaseOrders.AsNoTracking(),
                    line => line.DocEntry,
                    order => order.DocEntry,
                    (line, order) => new { line, order })
                .Where(x => x.order.DocNum == docNum && x.line.VisOrder == visOrder)
                .OrderByDescending(x => x.order.DocEntry)
                .Select(x => new
                {
                    x.order.DocEntry,
                    x.order.DocNum,
                    x.order.CardCode,
                    x.order.CardName,
                    x.order.NumAtCard,
                    x.line.LineNum,
                    x.line.VisOrder,
                    x.line.ItemCode,
                    x.line.ItemDescription,
                    x.line.Quantity,
                    x.line.OpenQuantity,
                    x.line.UnitMeasure,
                    x.line.Version,
                    x.line.WarehouseCode
                })
                .FirstOrDefaultAsync(ct);

            if (header == null)
            {
                // Both the document number and the user-facing line number go into the exception,
                // so the message identifies the requested line.
                throw new EntityNotFoundException("PURCHASE_ORDER", new object[] { docNum, lineNumber });
            }

            // Item defaults fill any blank line fields; the returned ItemCode also comes from the
            // defaults rather than from the line.
            var defaults = await GetItemDefaultsAsync(header.ItemCode, ct, false);
            // The line's warehouse wins and blanks count as missing; if both it and the item's
            // default are blank, WarehouseCode stays null and no QC redirect is tried.
            var warehouse = EmptyToNull(header.WarehouseCode) ?? EmptyToNull(defaults.DefaultWarehouse);
            // A version is resolved only for version-managed items, preferring the line's version
            // over the item default; otherwise it stays null even if the line has one.
            var version = defaults.VersionManaged ? (EmptyToNull(header.Version) ?? EmptyToNull(defaults.DefaultVersion)) : null;

            // A null CardCode becomes an empty string after trimming, and null quantities become
            // 0.
            return new PurchaseOrderLineInfoDto
            {
                DocEntry = header.DocEntry,
                DocNum = header.DocNum,
                LineNum = header.LineNum,
                LineNumber = header.VisOrder + 1,
                CardCode = (header.CardCode ?? "").Trim(),
                CardName = header.CardName,
                VendorReference = EmptyToNull(header.NumAtCard),
                ItemCode = defaults.ItemCode,
                ItemDescription = EmptyToNull(header.ItemDescription) ?? defaults.ItemName,
                OrderedQuantity = header.Quantity ?? 0m,
                OpenQuantity = header.OpenQuantity ?? 0m,
                UoM = EmptyToNull(header.UnitMeasure) ?? EmptyToNull(defaults.InventoryUoM),
                Version = version,
                WarehouseCode = warehouse == null ? null : await ReceiptWarehouseAsync(defaults.ItemCode, warehouse, ct),
                VersionManaged = defaults.VersionManaged,
                BatchManaged = defaults.BatchManaged,
                SerialManaged = defaults.SerialManaged,
                Pricing = defaults.Pricing
            };
        }

    /// <summary>
    /// When <c>mw_wareneingang_qsy</c> is i, receipts go to the warehouse's QC warehouse
    /// (or <c>mw_wareneingang_whs</c>) if the item is kept there.
    /// </summary>
    private async Task<string> ReceiptWarehouseAsync(string itemCode, string warehouse, CancellationToken ct)
    {
        // Both settings are fetched in one map call; the rule setting decides whether to redirect,
        // and the other supplies a fallback QC warehouse.
        var setup = await systemSettings.GetMapAsync(
            [ReceiptQcWarehouseSetting, ReceiptQcWarehouseRuleSetting], null);
        // The rule value is trimmed and compared case-insensitively; if it is missing or holds any
        // other value, the given warehouse is kept.
        if (!string.Equals(setup.GetValueOrDefault(ReceiptQcWarehouseRuleSetting)?.Trim(), ReceiptQcWarehouseAlways,
                StringComparison.OrdinalIgnoreCase))
            return warehouse;

        // The receiving warehouse's own QC warehouse code takes precedence over the global
        // setting.
        var itemQcWarehouse = await beasContext.Warehouses.AsNoTracking()
            .Where(w => w.WhsCode == warehouse)
            .Select(w => w.BeasQcWarehouseCode)
            .FirstOrDefaultAsync(ct);
        var qcWarehouse = EmptyToNull(itemQcWarehouse)
                          ?? EmptyToNull(setup.GetValueOrDefault(ReceiptQcWarehouseSetting));
        if (qcWarehouse == null) return warehouse;

        // The redirect happens only if the item has an item-warehouse record for the QC warehouse;
        // otherwise the original warehouse is returned.
        return await beasContext.ItemWarehouses.AsNoTracking()
            .AnyAsync(w => w.ItemCode == itemCode && w.WhsCode == qcWarehouse, ct)
            ? qcWarehouse
            : warehouse;
    }
    }
}
