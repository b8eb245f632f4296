using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer
{
    /// <summary>
    /// Aktarma (B1P) - Kalite Siparişinden sevk/fire transferi akışının iş kuralları.
    /// </summary>
    public partial class QcOrderTransferService : IQcOrderTransferRepository
    {
        /// <summary>B1P'de kalite siparişi satırındaki 'Aktarma' sütunu seçenekleri (sevk / fire).</summary>
        private static readonly string[] QcBaseTypes = { "QC", "QB" };

        /// <summary>Belge tipi kodlarının önceliğe göre sıralı listesi.</summary>
        private static readonly string[] DocumentTypeOrder =
        {
            "TransferRequest",
            "Transfer",
            "Issue",
            "ChangeItem",
            "PoReturn",
        };

        /// <summary>
        /// Aktarma akışının oluşturduğu belge tiplerinin SAP ObjectType kodları.
        /// </summary>
        private static readonly Dictionary<string, int> ObjectTypes = new()
        {
            ["Transfer"] = 67,
            ["TransferRequest"] = 1250000001,
            ["Issue"] = 60,
            ["PoReturn"] = 21,
        };

        /// <summary>
        /// "Ekli Belgeler" listesinde kullanılan, Mal Girişi (Receipt - 59) dahil ObjectType eşlemesi.
        /// </summary>
        private static readonly Dictionary<string, int> ExistingDocumentObjectTypes = new(ObjectTypes)
        {
            ["Receipt"] = 59,
        };

        /// <summary>Kalite siparişi satırından türetilen sevk/iadedeki ürün satırı kaynağı.</summary>
        private sealed record LineSource(string FromWarehouse, string DistNumber, int? SysNumber, bool Serial);

        /// <summary>Sevkte/iadede eklenecek ürün satırı: hangi belge tipi, hangi süreç türü (sevk/fire).</summary>
        private sealed record ResolvedLine(
            string DocumentType,
            string BaseType,
            decimal Quantity,
            string TargetWarehouse,
            int? TargetBinAbsEntry,
            LineSource Source,
            string? BeasTargetBin = null)
        {
            /// <summary>
            /// Set only when the line changes the item or its batch/serial number. Otherwise it
            /// stays null.
            /// </summary>
            public ChangeTarget? Change { get; init; }
        }

        /// <summary>Ürün / parti-seri numarası değişikliği hedefi.</summary>
        private sealed record ChangeTarget(string ItemCode, string BatchNumber, bool BatchManaged, bool SerialManaged);

        /// <summary>
        /// Aktarma için sevk yeri önerisi.
        /// </summary>
        public async Task<QcOrderWarehouseProposalDto> GetWarehouseProposalAsync(int docEntry, bool rejected)
        {
            // The creation type sent to the service-layer action chooses the reject (STB) or the
            // accepted (QCASTB) proposal. OrderType below must match this same flag.
            string form = rejected ? "STB" : "QCASTB";
            string created = (await ServiceLayerClient.ExecuteAsync(
                $"QualityControlOrders({docEntry})/BEAS.SDSiparisToBeasTransfer",
                HttpVerb.POST, new { CreationType = form })).Payload;
            using JsonDocument doc = JsonDocument.Parse(created);
            // GetProperty throws KeyNotFoundException if the response lacks Success or strErrMsg.
            // A null value is read as "", which counts as a failure.
            string success = doc.RootElement.GetProperty("Success").GetString() ?? "";
            string strErrMsg = doc.RootElement.GetProperty("strErrMsg").GetString() ?? "";
            // Any value other than "Y", after trimming, throws with the service's own message.
            // This includes an empty or missing flag.
            if (success.Trim() != "Y")
                throw new DataProcessException(strErrMsg);

            // On success, strErrMsg is still passed on as Message, because it may hold a note from
            // the service.
            return new QcOrderWarehouseProposalDto
            {
                OrderType = rejected ? QcOrderTransferBaseTypeCodes.Reject : QcOrderTransferBaseTypeCodes.Sevk,
                SourceWarehouse = doc.RootElement.GetProperty("fromBins").GetString(),
                SourceBinCode = doc.RootElement.GetProperty("fromBinsCode").GetString(),
                TargetWarehouse = doc.RootElement.GetProperty("belongsTo").GetString(),
                TargetBinCode = doc.RootElement.GetProperty("toBins").GetString(),
                SourceBinAbsEntry = ReadInt(doc, "fromBinsAbsEntry"),
                TargetBinAbsEntry = ReadInt(doc, "toBinsAbsEntry"),
                Message = strErrMsg,
            };
        }

        /// <summary>
        /// A missing property or a non-numeric value, such as null or a string, gives null. A
        /// number outside the int range still throws in GetInt32.
        /// </summary>
        private static int? ReadInt(JsonDocument created, string property) =>
            created.RootElement.TryGetProperty(property, out JsonElement el) && el.ValueKind == JsonValueKind.Number
                ? el.GetInt32()
                : (int?)null;

        /// <summary>
        /// Bir ürün satırına yansıtılmış aktarma stok hareketinin miktarı.
        /// </summary>
        internal sealed record PostedQuantity(int? SysNumber, string Warehouse, decimal Quantity);

        /// <summary>
        /// Oluşan belgeleri, iptal belgelerini hariç tutarak belge ve süreç türüne (sevk/fire) göre gruplayıp listeler.
        /// </summary>
        internal static List<QcOrderTransferExistingDocumentDto> BuildExistingDocuments(
            IEnumerable<PostedDocument> posted,
            IReadOnlyDictionary<ExistingDocumentKey, string>? numbers = null) =>
            posted
                .Where(p => (p.Row.Canceled ?? "").TrimEnd() != "C")
                .GroupBy(p => (p.DocumentType, p.Row.DocEntry, p.Row.BaseType))
                .Select(g =>
                {
                    // DocNum, DocDate and Canceled are header values, so the first row of the
                    // group stands for all of them. Only Quantity and the warehouse lists are
                    // combined across rows.
                    PostedDocumentRow first = g.First().Row;
                    // The indexer throws KeyNotFoundException for a document type with no entry
                    // here; every type passed in must appear in ObjectTypes or as Receipt.
                    int objectType = ExistingDocumentObjectTypes[g.Key.DocumentType];
                    return new QcOrderTransferExistingDocumentDto
                    {
                        DocumentType = g.Key.DocumentType,
                        ObjectType = objectType,
                        BatchSerial = numbers?.GetValueOrDefault(new(objectType, first.DocEntry, g.Key.BaseType)),
                        DocEntry = first.DocEntry,
                        DocNum = first.DocNum,
                        DocDate = first.DocDate,
                        Quantity = g.Sum(p => p.Row.Quantity),
                        FromWarehouse = JoinWarehouses(g.Select(p => p.Row.FromWarehouse)),
                        ToWarehouse = JoinWarehouses(g.Select(p => p.Row.ToWarehouse)),
                        Rejected = g.Key.BaseType == "QB",
                        Canceled = (first.Canceled ?? "").TrimEnd() == "Y",
                    };
                })
                .OrderBy(d => d.DocDate)
                .ThenBy(d => d.ObjectType)
                .ThenBy(d => d.DocNum)
                .ToList();

        /// <summary>
        /// Blank, null and duplicate codes are removed in first-seen order. For example, "W1 ",
        /// null, "W1", "W2" gives "W1, W2". An empty result returns null instead of "".
        /// </summary>
        private static string? JoinWarehouses(IEnumerable<string?> codes)
        {
            List<string> distinct = codes
                .Select(c => (c ?? "").TrimEnd())
                .Where(c => c != "")
                .Distinct()
                .ToList();
            return distinct.Count == 0 ? null : string.Join(", ", distinct);
        }

        /// <summary>
        /// Bir <paramref name="docEntry"/> kalite siparişi için oluşan aktarım belgelerinin sorguları, belge tipine göre.
        /// </summary>
        internal IEnumerable<(string DocumentType, IQueryable<PostedDocumentRow> Rows)> ExistingDocumentQueries(int docEntry)
        {
            IQueryable<PostedDocumentRow> TransferRequests(string baseType)
            {
                // A document belongs to this order when its base entry is the order and its base
                // line is one of the order's lines of the given base type. This is how the sevk
                // and reject rows are kept apart.
                IQueryable<int> lineNums = db.QualityControlOrdersLines
                    .Where(l => l.DocEntry == docEntry && l.BaseType == baseType)
                    .Select(l => l.LineNum);

                return db.InventoryTransferRequests
                    .Where(d => d.U_beas_baseEntry == docEntry && lineNums.Contains(d.U_beas_baseLine))
                    .Select(d => new PostedDocumentRow(
                        d.DocEntry, d.DocNum, d.DocDate, d.Canceled,
                        d.InventoryTransferRequestLines.Sum(l => (decimal?)l.Quantity) ?? 0,
                        string.Join(", ", d.InventoryTransferRequestLines
                            .Where(l => l.U_beas_BeasTargetBin == "")
                            .Select(l => (l.FromWarehouseCode ?? "").TrimEnd()).Distinct()),
                        string.Join(", ", d.InventoryTransferRequestLines
                            .Where(l => l.U_beas_BeasTargetBin == "")
                            .Select(l => (l.WarehouseCode ?? "").TrimEnd()).Distinct())));
            }

            IQueryable<PostedDocumentRow> StockTransfers(string baseType)
            {
                IQueryable<int> lineNums = db.QualityControlOrdersLines
                    .Where(l => l.DocEntry == docEntry && l.BaseType == baseType)
                    .Select(l => l.LineNum);

                return db.StockTransfers
                    .Where(d => d.U_beas_baseEntry == docEntry && lineNums.Contains(d.U_beas_baseLine))
                    .Select(d => new PostedDocumentRow(
                        d.DocEntry, d.DocNum, d.DocDate, d.Canceled,
                        d.StockTransferLines.Sum(l => (decimal?)l.Quantity) ?? 0,
                        string.Join(", ", d.StockTransferLines
                            .Where(l => l.U_beas_BeasTargetBin == "")
                            .Select(l => (l.FromWarehouseCode ?? "").TrimEnd()).Distinct()),
                        string.Join(", ", d.StockTransferLines
                            .Where(l => l.U_beas_BeasTargetBin == "")
                            .Select(l => (l.WarehouseCode ?? "").TrimEnd()).Distinct())));
            }

            IQueryable<PostedDocumentRow> Issues(string baseType)
            {
                IQueryable<int> lineNums = db.QualityControlOrdersLines
                    .Where(l => l.DocEntry == docEntry && l.BaseType == baseType)
                    .Select(l => l.LineNum);

                // A goods issue has no target warehouse, so WarehouseCode is used as the source
                // and the target is "".
                return db.InventoryGenExits
                    .Where(d => d.U_beas_baseEntry == docEntry && lineNums.Contains(d.U_beas_baseLine))
                    .Select(d => new PostedDocumentRow(
                        d.DocEntry, d.DocNum, d.DocDate, d.Canceled,
                        d.InventoryGenExitLines.Sum(l => (decimal?)l.Quantity) ?? 0,
                        string.Join(", ", d.InventoryGenExitLines
                            .Where(l => l.U_beas_BeasTargetBin == "")
                            .Select(l => (l.WarehouseCode ?? "").TrimEnd()).Distinct()),
                        ""));
            }

            // Both stock transfers and transfer requests are reported under the TransferRequest
            // type, so each document keeps the TransferRequest object type in the list and its
            // batch/serial lookup. Sevk and reject rows of the same document stay apart because
            // the grouping key includes the base type.
            yield return (QcOrderTransferDocumentTypeCodes.TransferRequest,
                StockTransfers(QcOrderTransferBaseTypeCodes.Sevk)
                    .Concat(StockTransfers(QcOrderTransferBaseTypeCodes.Reject))
                    .Concat(TransferRequests(QcOrderTransferBaseTypeCodes.Sevk))
                    .Concat(TransferRequests(QcOrderTransferBaseTypeCodes.Reject)));
            yield return (QcOrderTransferDocumentTypeCodes.Issue,
                Issues(QcOrderTransferBaseTypeCodes.Sevk).Concat(Issues(QcOrderTransferBaseTypeCodes.Reject)));
        }

        /// <summary>
        /// The three queries run one after another and are awaited in turn, not in parallel. They
        /// share one context, and a context does not support parallel operations.
        /// </summary>
        private async Task<TransferredTotals> GetTransferredTotalsAsync(int docEntry)
        {
            List<BaseTypeQuantity> transferLines = await StockTransferTotals(docEntry).ToListAsync();
            List<BaseTypeQuantity> issueLines = await GoodsIssueTotals(docEntry).ToListAsync();
            List<BaseTypeQuantity> rmaLines = await PurchaseReturnTotals(docEntry).ToListAsync();

            IEnumerable<BaseTypeQuantity> allDocuments = transferLines.Concat(issueLines).Concat(rmaLines);
            decimal sevk = 0, reject = 0;
            // Only the literal base types "QC" (accepted) and "QB" (rejected) are counted. For
            // example, QC 5 + QB 2 + QC 3 gives sevk 8 and reject 2, and rows of any other type
            // are ignored.
            foreach (var d in allDocuments)
            {
                if (d.BaseType == "QC") sevk += d.Quantity;
                else if (d.BaseType == "QB") reject += d.Quantity;
            }

            return new TransferredTotals(sevk, reject);
        }
    }
}
