using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Others.Exceptions;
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
        /// Suggests the target warehouse and bin for a QC order after inspection; rejected selects the
        /// QCBAD rules, otherwise QCGOOD. Throws EntityNotFoundException when the order does not exist.
        /// </summary>
        public async Task<QcOrderWarehouseProposalDto> GetWarehouseProposalAsync(int docEntry, bool rejected)
        {
            var order = await beasContext.QcOrders.AsNoTracking()
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry)
                ?? throw new EntityNotFoundException("QC_ORDER", docEntry);

            // Values are right-trimmed so they compare equal to the trimmed rule codes below.
            var itemCode = order.ItemCode.TrimEnd();
            var cardCode = (order.CardCode ?? "").TrimEnd();
            var project = (order.Project ?? "").TrimEnd();
            var sourceWarehouse = (order.OriginalWarehouse ?? "").TrimEnd();

            var itemRule = await beasContext.Items.AsNoTracking()
                .Where(i => i.ItemCode == itemCode)
                .Select(i => new { DefaultWarehouse = i.DefaultWarehouse, WareHouseRuleCode = i.WareHouseRuleCode })
                .FirstOrDefaultAsync();

            var defaultWarehouse = (itemRule?.DefaultWarehouse ?? "").TrimEnd();
            var ruleGroup = (itemRule?.WareHouseRuleCode ?? "").TrimEnd();
            var docType = rejected ? "QCBAD" : "QCGOOD";

            // Rule match: item rule ("I") or the item's group rule ("G"); an empty card, project or
            // from-warehouse on a rule acts as a wildcard.
            var rule = await beasContext.WarehouseRuleLines.AsNoTracking()
                .Where(r => r.DocType == docType
                            && ((r.Code == itemCode && r.Type == "I")
                                || (ruleGroup != "" && r.Code == ruleGroup && r.Type == "G"))
                            && ((r.CardCode ?? "") == "" || r.CardCode == cardCode)
                            && ((r.ProjectCode ?? "") == "" || r.ProjectCode == project)
                            && (r.WarehouseCode == defaultWarehouse
                                || (r.FromWarehouseCode ?? "") == ""
                                || r.FromWarehouseCode == sourceWarehouse))
                .OrderByDescending(r => r.Type)
                .ThenBy(r => r.SortId)
                .FirstOrDefaultAsync();

            // No matching rule falls back to the item's default warehouse, which is empty when the
            // item is missing.
            if (rule == null)
                return new QcOrderWarehouseProposalDto { ToWarehouse = defaultWarehouse };

            return new QcOrderWarehouseProposalDto
            {
                ToWarehouse = (rule.ToWarehouseCode ?? "").TrimEnd(),
                ToBin = (rule.ToBinCode ?? "").TrimEnd(),
                RuleId = (rule.RuleId ?? "").TrimEnd(),
                RuleCode = rule.Code.TrimEnd(),
                RuleType = rule.Type.TrimEnd(),
                Description = rule.Description ?? ""
            };
        }

        /// <summary>
        /// A missing property or a non-numeric value, such as null or a string, gives null. A
        /// number outside the int range still throws in GetInt32.
        /// </summary>
        private static int? ReadInt(JsonDocument created, string property) =>
            created.RootElement.TryGetProperty(property, out JsonElement el) && el.ValueKind == JsonValueKind.Number
                ? el.GetInt32()
                : null;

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
            // A document belongs to this order when a line of it carries the order as its base
            // entry and a QC base type; the base type on each row is how the sevk and reject rows
            // are kept apart. One row per document line; BuildExistingDocuments adds them up.
            IQueryable<PostedDocumentRow> TransferRequests() =>
                from l in beasContext.TransferRequestLines
                where l.BeasBaseDocEntry == docEntry && QcBaseTypes.Contains(l.BeasBaseType)
                join d in beasContext.TransferRequests on l.DocEntry equals d.DocEntry
                select new PostedDocumentRow(d.DocEntry, d.DocNum, d.DocDate, l.BeasBaseType,
                    l.FromWarehouseCode, l.WarehouseCode, null, l.Quantity ?? 0);

            IQueryable<PostedDocumentRow> StockTransfers() =>
                from l in beasContext.StockTransferLines
                where l.BeasBaseDocEntry == docEntry && QcBaseTypes.Contains(l.BeasBaseType)
                join d in beasContext.StockTransfers on l.DocEntry equals d.DocEntry
                select new PostedDocumentRow(d.DocEntry, d.DocNum, d.DocDate, l.BeasBaseType,
                    l.FromWarehouseCode, l.WarehouseCode, null, l.Quantity ?? 0);

            // A goods issue has no target warehouse, so WhsCode is used as the source and the
            // target is "".
            IQueryable<PostedDocumentRow> Issues() =>
                from l in beasContext.GoodsIssueLines
                where l.BeasBaseDocEntry == docEntry && QcBaseTypes.Contains(l.BeasBaseType)
                join d in beasContext.GoodsIssues on l.DocEntry equals d.DocEntry
                select new PostedDocumentRow(d.DocEntry, d.DocNum, d.DocDate, l.BeasBaseType,
                    l.WhsCode, "", null, l.Quantity ?? 0);

            // The return lines carry no warehouse column in this model, so both warehouses stay
            // empty.
            IQueryable<PostedDocumentRow> PurchaseReturns() =>
                from l in beasContext.PurchaseReturnLines
                where l.BeasBaseDocEntry == docEntry && QcBaseTypes.Contains(l.BeasBaseType)
                join d in beasContext.PurchaseReturns on l.DocEntry equals d.DocEntry
                select new PostedDocumentRow(d.DocEntry, d.DocNum, d.DocDate, l.BeasBaseType,
                    null, "", d.Canceled, l.Quantity ?? 0);

            // Each document type keeps its own object type, so the batch/serial lookup of
            // NumbersPerDocumentAsync (keyed by the OITL document type) finds its rows.
            yield return (QcOrderTransferDocumentTypeCodes.Transfer, StockTransfers());
            yield return (QcOrderTransferDocumentTypeCodes.TransferRequest, TransferRequests());
            yield return (QcOrderTransferDocumentTypeCodes.Issue, Issues());
            yield return (QcOrderTransferDocumentTypeCodes.PoReturn, PurchaseReturns());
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
