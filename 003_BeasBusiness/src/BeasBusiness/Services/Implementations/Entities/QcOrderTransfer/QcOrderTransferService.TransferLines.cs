/*
 * Builds the transfer lines offered for a QC order and posts the SAP documents behind a transfer.
 * GetTransferLinesAsync loads the order's lines, stamps each with one outgoing price from
 * OutgoingPriceAsync, and copies the warehouse proposal onto lines that start elsewhere.
 * PostChangeItemAsync posts a goods issue, reads the issue's stored stock prices, posts a goods
 * receipt at those prices, then books the receipt's target bins. Static helpers derive the order's
 * batch and build lines either from posted quantities or as a single fallback line.
 */
using System.Linq;
using BeasBusiness.Data;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;

using global::System.Text.Json;
using BeasBusiness.Models.GoodsIssue;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

public partial class QcOrderTransferService : IQcOrderTransferRepository
{
    public async Task<List<QcOrderTransferLineDto>> GetTransferLinesAsync(int docEntry)
    {
        // The order is read without tracking; an unknown DocEntry throws KeyNotFoundException
        // instead of returning an empty list.
        QcOrderDB order = await beasContext.QcOrders.AsNoTracking()
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry)
            ?? throw new KeyNotFoundException($"QC Order with DocEntry '{docEntry}' not found.");

        List<QcOrderTransferLineDto> lines = (await LoadLinesAsync(order)).Lines;
        // One price is computed for the whole order and applied to every line; it is null when no
        // settings service is present.
        decimal? price = await OutgoingPriceAsync(order);
        foreach (var line in lines) line.Price = price;
        var proposal = await GetWarehouseProposalAsync(docEntry, false);
        // Only lines whose source warehouse differs from the proposed target get the target, bin
        // and rule fields. For example, with a proposal to Q2, a line already in Q2 keeps its own
        // values.
        foreach (QcOrderTransferLineDto line in lines
            .Where(l => proposal.ToWarehouse != l.FromWarehouse))
        {
            line.ToWarehouse = proposal.ToWarehouse;
            line.ToBinCode = proposal.ToBin;
            line.RuleId = proposal.RuleId;
            line.RuleCode = proposal.RuleCode;
            line.RuleType = proposal.RuleType;
            line.RuleDescription = proposal.Description;
        }
        return lines;
    }

    internal async Task<decimal?> OutgoingPriceAsync(QcOrderDB order)
    {
        // Without settings no valuation can be chosen, so the price stays null rather than
        // failing.
        if (settings == null) return null;
        string itemCode = order.ItemCode.TrimEnd();
        string sourceWarehouse = (order.OriginalWarehouse ?? "").TrimEnd();
        string procurementMethod = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode).Select(i => i.ProcurementMethod).FirstOrDefaultAsync();
        // The item's procurement method selects which valuation setting is read; both settings
        // come back in one map lookup.
        var priceSetting = InventoryPricing.SettingFor(procurementMethod);
        IReadOnlyDictionary<string, string?> valuation = await settings.GetMapAsync([priceSetting, IssuePriceSetting]);
        var priceType = (valuation.GetValueOrDefault(priceSetting) ?? "").Trim();
        // In by-warehouse issue pricing, a positive production price list on the source warehouse
        // replaces the price type with its number as an invariant string, so list 3 gives "3". A
        // null or zero list keeps the setting's value.
        if ((valuation.GetValueOrDefault(IssuePriceSetting) ?? "").Trim() == IssuePriceByWarehouse)
        {
            int? priceList = await beasContext.Warehouses.AsNoTracking()
                .Where(w => w.WhsCode == sourceWarehouse).Select(w => w.BeasProductionPriceList).FirstOrDefaultAsync();
            if (priceList is > 0) priceType = priceList.Value.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
        }
        // An empty price type falls back to the last purchase price.
        if (priceType == "") priceType = LastPurchasePrice;
        var valuationEngine = new PkValuation(beasContext, settings, itemPrices);
        // A null order quantity is valued as 1; only the price of the returned pair is used.
        var (price, _) = await valuationEngine.PriceDeterminationAsync(priceType, itemCode, "", -99L, sourceWarehouse,
            CancellationToken.None, order.Quantity ?? 1M, "");
        return price;
    }

    /// <summary>
    /// Returns no lines, only the transferred totals, with the flag set to false.
    /// </summary>
    private async Task<LoadedLines> TotalsOnlyAsync(int docEntry)
    {
        List<QcOrderTransferLineDto> lines = [];
        TransferredTotals totals = await GetTransferredTotalsAsync(docEntry);
        return new LoadedLines(lines, totals, false);
    }

    // ----- helpers -----

    private async Task PostChangeItemAsync(List<ResolvedLine> group, string itemCode, int docEntry, string docDate, string taxDate,
        string remarks, QcOrderTransferDocumentResultDto result)
    {
        // 1) Goods issue of the source stock.
        using JsonDocument issued = await sapClient.PostAndReadAsync("InventoryGenExits", new SapGoodsIssueDto
        {
            DocDate = docDate, TaxDate = taxDate, Comments = remarks,
            DocumentLines = group.Select(l => OutgoingLine(l, itemCode, docEntry, null)).ToList()
        });
        // A missing DocEntry in the response becomes 0, and that value is then used to read the
        // issue's lines.
        int issueDocEntry = ReadInt(issued, "DocEntry") ?? 0;
        result.Documents.Add(new QcOrderTransferCreatedDocumentDto
        {
            DocumentType = "ChangeItem", ObjectType = GoodsIssueObjectType, DocEntry = issueDocEntry, DocNum = ReadInt(issued, "DocNum")
        });

        // The issue must be posted before this read. Stock prices are ordered by LineNum so that
        // receipt line i takes prices[i]; if fewer prices come back, the remaining receipt lines
        // get a null price.
        List<decimal?> prices = await beasContext.GoodsIssueLines.AsNoTracking()
            .Where(l => l.DocEntry == issueDocEntry).OrderBy(l => l.LineNum).Select(l => l.StockPrice).ToListAsync();

        // 2) Goods receipt into the target, priced at the issue's stock prices.
        using JsonDocument received = await sapClient.PostAndReadAsync("InventoryGenEntries", new SapGoodsReceiptDto
        {
            DocDate = docDate, TaxDate = taxDate, Comments = remarks,
            DocumentLines = group.Select((l, i) => ReceiptLine(l, i < prices.Count ? prices[i] : null, docEntry)).ToList()
        });
        // A missing receipt DocEntry becomes 0 and is still recorded and passed to the bin
        // booking.
        int receiptDocEntry = ReadInt(received, "DocEntry") ?? 0;
        result.Documents.Add(new QcOrderTransferCreatedDocumentDto
        {
            DocumentType = "ChangeItem", ObjectType = GoodsReceiptObjectType, DocEntry = receiptDocEntry, DocNum = ReadInt(received, "DocNum")
        });

        // 3) Book the BEAS target bins behind the receipt.
        result.BinBookingErrors.AddRange(await BookBeasTargetBinsAsync(GoodsReceiptObjectType, receiptDocEntry, group));
    }

    private async Task<JsonDocument> PostPurchaseReturnAsync(QcOrderDB order, List<ResolvedLine> group, string itemCode, int docEntry,
        string vendor, string docDate, string taxDate, string remarks)
    {
        // One outgoing price, from the order's item and source warehouse, is applied to every
        // return line.
        decimal? price = await OutgoingPriceAsync(order);
        return await sapClient.PostAndReadAsync("PurchaseReturns", new SapPurchaseReturnDto
        {
            CardCode = vendor, DocDate = docDate, TaxDate = taxDate, Comments = remarks,
            DocumentLines = group.Select(l => OutgoingLine(l, itemCode, docEntry, price)).ToList()
        });
    }

    /// <summary>A goods receipt line for the changed item, carrying its target bin.</summary>
    private static SapGoodsReceiptLineDto ReceiptLine(ResolvedLine line, decimal? price, int docEntry)
    {
        // Only lines that carry a change target may reach here; the null-forgiving operator
        // asserts it.
        ChangeTarget change = line.Change!;
        bool managed = change.BatchManaged || change.SerialManaged;
        var dto = new SapGoodsReceiptLineDto
        {
            ItemCode = change.ItemCode,
            Quantity = line.Quantity,
            WarehouseCode = line.TargetWarehouse,
            Price = price,
            U_beas_basetype = line.BaseType,
            U_beas_basedocentry = docEntry,
            U_beas_baseline = 0,
            BatchNumbers = change.BatchManaged
                ? [new SapStockTransferBatchDto { BatchNumber = change.BatchNumber, Quantity = line.Quantity }]
                : [],
            SerialNumbers = change.SerialManaged
                ? [new SapSerialNumberDto { InternalSerialNumber = change.BatchNumber, Quantity = line.Quantity }]
                : null
        };
        // A bin allocation is added only when a target bin is resolved, and it covers the full
        // line quantity.
        if (line.TargetBinAbsEntry is { } bin)
            dto.DocumentLinesBinAllocations =
            [
                new SapGoodsReceiptBinAllocationDto
                {
                    BinAbsEntry = bin, Quantity = line.Quantity,
                    SerialAndBatchNumbersBaseLine = managed ? 0 : -1
                }
            ];
        return dto;
    }

    /// <summary>The batch key the BEAS inventory ledger uses for this split.</summary>
    private async Task<string> BeasBatchKeyAsync(ResolvedLine line)
    {
        // Without a change target, the key comes from the source: a serial's SysNumber as an
        // invariant string (0 when null), otherwise its DistNumber.
        ChangeTarget? change = line.Change;
        if (change == null)
            return line.Source.Serial
                ? line.Source.SysNumber.GetValueOrDefault().ToString(global::System.Globalization.CultureInfo.InvariantCulture)
                : line.Source.DistNumber;
        if (change.SerialManaged)
        {
            // For a serial-managed target, the serial's SysNumber is looked up by item and number;
            // if it is not found, the key is "0".
            int? serialSysNumber = await beasContext.SerialNumbers.AsNoTracking()
                .Where(s => s.ItemCode == change.ItemCode && s.DistNumber == change.BatchNumber)
                .Select(s => s.SysNumber).FirstOrDefaultAsync();
            return (serialSysNumber ?? 0).ToString(global::System.Globalization.CultureInfo.InvariantCulture);
        }
        // A batch-managed target uses its batch number; an unnumbered target uses an empty key.
        return change.BatchManaged ? change.BatchNumber : "";
    }

    private static string LinePrefix(int lineNumber) => lineNumber > 0 ? $"Line {lineNumber}: " : "";
    #region Open transfer state

    internal static bool IsBatchOrder(BeasBusiness.Models.QcOrder.QcOrderDB order)
        => (order.BaseType ?? "").Trim() == BatchOrderBaseType;

    internal static string OrderBatch(BeasBusiness.Models.QcOrder.QcOrderDB order)
    {
        string baseOrder = (order.BaseOrder ?? "").TrimEnd();
        // A batch order with a non-empty base order uses the base order as its batch; otherwise
        // the order's own batch number is used, which may be "".
        return IsBatchOrder(order) && baseOrder != "" ? baseOrder : (order.BatchNumber ?? "").TrimEnd();
    }

    private static LineSource OrderBatchSource(BeasBusiness.Models.QcOrder.QcOrderDB order, string sourceWarehouse)
    {
        string distNumber = OrderBatch(order);
        // An order without a batch cannot provide a batch source.
        if (distNumber == "")
            throw new InvalidOperationException($"QC Order '{order.DocEntry}' has no batch to transfer.");
        return new LineSource(sourceWarehouse, distNumber, null, false);
    }

    internal static void OfferWholeBatch(IEnumerable<QcOrderTransferLineDto> lines)
    {
        // Only lines with a SysNumber are changed. With OnHand 5 and TotalQuantity 3, Quantity
        // becomes 8 and OpenQuantity 5; a negative OnHand such as -2 gives OpenQuantity 0.
        foreach (var line in lines.Where(l => l.SysNumber.HasValue))
        {
            line.Quantity = line.OnHand + line.TotalQuantity;
            line.OpenQuantity = Math.Max(0M, line.OnHand);
        }
    }

    internal static List<QcOrderTransferLineDto> BuildLines(
        BeasBusiness.Models.QcOrder.QcOrderDB order,
        LineItem item,
        IReadOnlyList<PostedQuantity> posted,
        IReadOnlyDictionary<int, NumberInfo> numbers)
    {
        string orderBatch = OrderBatch(order);
        // Posted quantities without a SysNumber, or whose SysNumber has no entry in numbers, are
        // dropped. Version prefers the number's own value over the order's.
        var lines = posted
            .Where(p => p.SysNumber.HasValue && numbers.ContainsKey(p.SysNumber!.Value))
            .Select(p => new QcOrderTransferLineDto
            {
                ItemCode = order.ItemCode.TrimEnd(),
                DistNumber = numbers[p.SysNumber!.Value].DistNumber,
                SysNumber = p.SysNumber,
                BatchManaged = item.BatchManaged,
                SerialManaged = item.SerialManaged,
                Version = numbers[p.SysNumber.Value].Version ?? order.Version?.TrimEnd(),
                FromWarehouse = p.Warehouse,
                Unit = item.Unit,
                Quantity = p.Quantity
            }).ToList();
        // Orders of type "B" that have a batch keep only the lines of that batch.
        if ((order.Type ?? "").Trim() == "B" && orderBatch != "")
            lines = lines.Where(l => l.DistNumber == orderBatch).ToList();
        return lines;
    }

    internal static QcOrderTransferLineDto FallbackLine(
        BeasBusiness.Models.QcOrder.QcOrderDB order,
        LineItem item,
        int? orderBatchSysNumber)
    {
        string orderBatch = OrderBatch(order);
        // For unnumbered items the line has an empty number and a null SysNumber.
        string distNumber = item.Numbered ? orderBatch : "";
        // A serial line with a number is offered as quantity 1; otherwise the order quantity is
        // used, or 0 when it is null.
        return new QcOrderTransferLineDto
        {
            ItemCode = order.ItemCode.TrimEnd(),
            DistNumber = distNumber,
            SysNumber = distNumber != "" ? orderBatchSysNumber : null,
            BatchManaged = item.BatchManaged,
            SerialManaged = item.SerialManaged,
            Version = order.Version?.TrimEnd(),
            FromWarehouse = (order.OriginalWarehouse ?? "").TrimEnd(),
            Unit = item.Unit,
            Quantity = item.SerialManaged && distNumber != "" ? 1M : order.Quantity ?? 0M
        };
    }
    #endregion
}
