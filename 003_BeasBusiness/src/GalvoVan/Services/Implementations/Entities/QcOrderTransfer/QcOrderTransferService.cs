using Microsoft.EntityFrameworkCore;
using System.Collections;
using BeasBusiness.Data;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer
{
    public partial class QcOrderTransferService : IQcOrderTransferRepository
    {
        internal static void ApplyQuantities(
            List<QcOrderTransferLineDto> lines,
            IReadOnlyDictionary<int, (decimal Good, decimal Rejected)> movedByNumber,
            TransferredTotals totals,
            IReadOnlyDictionary<(int? SysNumber, string FromWarehouse), decimal> onHand)
        {
            // Number the lines by their serial or batch number, and within a
            // number by the warehouse the material is taken from.
            var lineNum = 0;
            foreach (var line in lines
                .OrderBy(l => l.DistNumber)
                .ThenBy(l => l.FromWarehouse))
            {
                line.LineNum = ++lineNum;
                if (line.SysNumber is int sys)
                {
                    // A number with no movement yet reads as (0, 0) through the default tuple.
                    var moved = movedByNumber.GetValueOrDefault(sys);
                    line.GoodQuantity = moved.Good;
                    line.RejectedQuantity = moved.Rejected;
                }
                else
                {
                    // A line without a system number gets the order's whole transferred totals,
                    // not a per-number share.
                    line.GoodQuantity = totals.Good;
                    line.RejectedQuantity = totals.Rejected;
                }
                line.TotalQuantity = line.GoodQuantity + line.RejectedQuantity;
                // On hand is keyed by number and source warehouse together; a pair with no stock
                // entry counts as zero.
                line.OnHand = onHand.GetValueOrDefault((line.SysNumber, line.FromWarehouse));
                // Open is what the line still lacks, capped by what is on hand and never below
                // zero. Example: Quantity 10, Total 4, OnHand 3 gives min(6, 3) = 3; Total 12
                // gives max(0, -2) = 0.
                line.OpenQuantity = Math.Max(
                    0,
                    Math.Min(line.Quantity - line.TotalQuantity, line.OnHand));
            }

            // Restores the numbering order in the caller's list, which the loop above only read
            // through a sorted view.
            lines.Sort((a, b) => a.LineNum.CompareTo(b.LineNum));
        }

        /// <summary>
        /// Quantities moved per system number by the outbound movements of the
        /// given posted QC lines. A movement on a QB line counts as rejected,
        /// a movement on any other QC line as good. Movements of lines that are
        /// not QC lines are ignored.
        /// </summary>
        internal static Dictionary<int, (decimal Good, decimal Rejected)> AggregateMoved(
            IEnumerable<PostedLineKey> keys,
            IEnumerable<OutboundMovement> outbound)
        {
            // When a document line appears under several QC base types, only the first one met
            // decides whether its movements count as good or rejected.
            var baseTypeOf = keys
                .Where(k => QcBaseTypes.Contains(k.BaseType))
                .GroupBy(k => (k.ObjectType, k.DocEntry, k.LineNum))
                .ToDictionary(g => g.Key, g => g.First().BaseType);

            var result = new Dictionary<int, (decimal Good, decimal Rejected)>();
            foreach (var movement in outbound)
            {
                // Movements whose line is not a QC line find no base type and are skipped.
                if (!baseTypeOf.TryGetValue((movement.ObjectType, movement.DocEntry, movement.DocLine), out var baseType))
                    continue;
                var mapped = result.GetValueOrDefault(movement.SysNumber);
                // Every move on a QB line is added to rejected, and every move on any other QC
                // line to good.
                result[movement.SysNumber] = baseType == "QB"
                    ? (mapped.Good, mapped.Rejected + movement.Quantity)
                    : (mapped.Good + movement.Quantity, mapped.Rejected);
            }
            return result;
        }

        // The batch of a batch-managed line; serial lines and lines without a
        // number carry none.
        private static List<SapStockTransferBatchDto> Batches(ResolvedLine line) =>
            line.Source.DistNumber != "" && !line.Source.Serial
                ? [new SapStockTransferBatchDto
                {
                    BatchNumber = line.Source.DistNumber,
                    Quantity = line.Quantity
                }]
                : [];

        /// <summary>
        /// Null rather than empty when the line is not serial, unlike Batches.
        /// </summary>
        private static List<SapSerialNumberDto>? Serials(ResolvedLine line) =>
            line.Source.Serial
                ? [new SapSerialNumberDto
                {
                    // A serial line without a system number is sent with zero here.
                    SystemSerialNumber = line.Source.SysNumber.GetValueOrDefault(),
                    InternalSerialNumber = line.Source.DistNumber,
                    Quantity = line.Quantity
                }]
                : null;

        /// <summary>
        /// The base line is always 0, so every document line points to the order's first base line.
        /// </summary>
        private static SapGoodsIssueLineDto OutgoingLine(ResolvedLine line, string itemCode, int docEntry, decimal? price = null) => new()
        {
            ItemCode = itemCode,
            Quantity = line.Quantity,
            WarehouseCode = line.Source.FromWarehouse,
            Price = price,
            U_beas_basetype = line.BaseType,
            U_beas_basedocentry = docEntry,
            U_beas_baseline = 0,
            BatchNumbers = Batches(line),
            SerialNumbers = Serials(line)
        };

        private static SapStockTransferLineDto TransferLine(ResolvedLine line, string itemCode, int docEntry) => new()
        {
            ItemCode = itemCode,
            Quantity = line.Quantity,
            WarehouseCode = line.TargetWarehouse,
            FromWarehouseCode = line.Source.FromWarehouse,
            U_beas_basetype = line.BaseType,
            U_beas_basedocentry = docEntry,
            U_beas_baseline = 0,
            BatchNumbers = Batches(line),
            SerialNumbers = Serials(line),
            StockTransferLinesBinAllocations = line.TargetBinAbsEntry is int binAbsEntry
            ?
            [
                new SapStockTransferBinAllocationDto
                {
                    BinAbsEntry = binAbsEntry,
                    Quantity = line.Quantity,
                    SerialAndBatchNumbersBaseLine = line.Source.DistNumber != "" ? 0 : -1
                }
            ]
            : null
        };

        /// <summary>
        /// Planned, transferred and remaining quantity of a QC order, together
        /// with its good and rejected split.
        /// </summary>
        public async Task<QcOrderTransferInfoDto> GetTransferInfoAsync(int docEntry)
        {
            // The order is read untracked, as it is only read here.
            var qcOrder = await beasContext.QcOrders
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry)
                ?? throw new EntityNotFoundException("QC_ORDER", docEntry);

            // Only batch orders with material transfer load their lines; all
            // other orders report their totals alone.
            var info = IsBatchOrder(qcOrder) && qcOrder.MaterialTransfer == 1
                ? await LoadLinesAsync(qcOrder)
                : await TotalsOnlyAsync(docEntry);
            // An order without a planned quantity is treated as planning zero.
            var planned = qcOrder.Quantity ?? 0;

            return new QcOrderTransferInfoDto
            {
                PlannedQuantity = planned,
                TransferredQuantity = info.Totals.Total,
                RemainingQuantity = info.Remaining(planned),
                GoodQuantity = info.Totals.Good,
                RejectedQuantity = info.Totals.Rejected
            };
        }

        /// <summary>
        /// The SAP documents already created for a QC order, each with the
        /// batch or serial numbers it moved.
        /// </summary>
        public async Task<List<QcOrderTransferExistingDocumentDto>> GetExistingDocumentsAsync(int docEntry)
        {
            // Only existence is checked here, so a missing order fails before any document query
            // runs.
            if (!await beasContext.QcOrders.AsNoTracking()
                    .AnyAsync(x => x.DocEntry == docEntry))
                throw new EntityNotFoundException("QC_ORDER", docEntry);

            var posted = new List<PostedDocument>();
            foreach (var (documentType, query) in ExistingDocumentQueries(docEntry))
            {
                // Queries run one after another, as a single context must not run several at once.
                var rows = await query.ToListAsync();
                posted.AddRange(rows.Select(row => new PostedDocument(documentType, row)));
            }

            var numbers = await NumbersPerDocumentAsync(docEntry);
            return BuildExistingDocuments(posted, numbers);
        }

        /// <summary>
        /// Per existing document, the distinct batch or serial numbers of its QC
        /// lines, ordered and joined by commas. Movements of lines that are not
        /// QC lines are ignored, and documents without any number are left out.
        /// </summary>
        internal static Dictionary<ExistingDocumentKey, string> NumbersPerDocument(
            IEnumerable<PostedLineKey> keys,
            IEnumerable<NumberedMovement> movements,
            IReadOnlyDictionary<(string ItemCode, int SysNumber), string> distNumbers)
        {
            var baseTypeOf = keys
                .Where(k => QcBaseTypes.Contains(k.BaseType))
                .GroupBy(k => (k.ObjectType, k.DocEntry, k.LineNum))
                .ToDictionary(g => g.Key, g => g.First().BaseType);

            return movements
                .Where(m => baseTypeOf.ContainsKey((m.ObjectType, m.DocEntry, m.DocLine)))
                .GroupBy(m => new ExistingDocumentKey(
                    m.ObjectType, m.DocEntry, baseTypeOf[(m.ObjectType, m.DocEntry, m.DocLine)]))
                .Select(g => (g.Key, Numbers: g
                    .Select(m => distNumbers.GetValueOrDefault((m.ItemCode, m.SysNumber), ""))
                    .Where(n => n != "")
                    .Distinct()
                    .Order(StringComparer.Ordinal)
                    .ToList()))
                .Where(d => d.Numbers.Count > 0)
                .ToDictionary(d => d.Key, d => string.Join(", ", d.Numbers));
        }

    internal sealed record NumberInfo(string DistNumber, string Version);
    internal sealed record LineItem(
        bool   BatchManaged,
        bool   SerialManaged,
        string Unit)
    {
        /// <summary>
        /// True when the item is tracked by batch or by serial number; either way its lines carry a
        /// SysNumber, so an item flagged for both still counts once as numbered. Only items with
        /// neither flag are treated as plain quantity lines, and the Unit then decides nothing
        /// about a number column. Because this is computed on each read rather than stored, the
        /// value can never drift from the two flags, and records built with the same flags always
        /// compare equal on it too. Callers that branch on numbered versus plain lines should test
        /// this property instead of repeating the flag check, so both kinds of management stay
        /// handled alike everywhere.
        /// </summary>
        public bool Numbered => BatchManaged || SerialManaged;
    }
    internal sealed record PostedLineKey(int ObjectType, int DocEntry, int LineNum, string BaseType);
    internal sealed record OutboundMovement(int ObjectType, int DocEntry, int DocLine, int SysNumber, decimal Quantity);
    internal sealed record LoadedLines(
        List<QcOrderTransferLineDto> Lines,
        TransferredTotals            Totals,
        bool                         WholeBatch)
    {
        /// <summary>
        /// The remainder this form posts. For a whole batch it is the open quantity of the lines;
        /// otherwise it is the plan less what this form has transferred, floored at zero.
        /// </summary>
        public decimal Remaining(decimal planned) => WholeBatch
            ? Lines.Sum(l => l.OpenQuantity)
            : Math.Max(planned - Totals.Total, 0m);

        /// <summary>
        /// Whether the batch is already fully posted: for a whole batch when no line has an open
        /// quantity left, otherwise when the transferred total reaches the plan.
        /// </summary>
        public bool Complete(decimal planned) => WholeBatch
            ? Lines.All(l => l.OpenQuantity <= 0m)
            : Totals.Total >= planned;
    }
    internal sealed record ExistingDocumentKey(int ObjectType, int DocEntry, string BaseType);
    }
}
