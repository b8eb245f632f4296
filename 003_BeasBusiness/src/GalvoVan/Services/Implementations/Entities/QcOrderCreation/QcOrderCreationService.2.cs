using System.Data;
using System.Globalization;

using BeasBusiness.Data;
using BeasBusiness.Models.Source.OData;
using BeasBusiness.Constants;
using BeasBusiness.Models;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcInspectionPlanDocuments;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.Collection;
using BeasBusiness.Models.QcOrder.QcOrderAdditionalDocuments;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Models.QcOrder.QcOrderDocuments;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement.QcOrderMeasurementPicture;
using BeasBusiness.Models.QcOrder.QcOrderSpecialNote;
using BeasBusiness.Models.QcOrder.QcOrderValueCollection;
using BeasBusiness.Services.Implementations.Entities.QcOrders;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation;

public partial class QcOrderCreationService : IQcOrderCreationRepository
{
    private IQueryable<QcOrderDB> MatchingOrders(
        string chargeId, string itemCode, int documentNumber, string orderPerBatch)
    {
        // Only batch charge IDs can be matched per item ("i") or per batch ("b"). Any other rule,
        // and every non-batch charge, matches on charge ID plus document number.
        return orderPerBatch switch
        {
            "i" when chargeId.StartsWith(BatchChargeIdPrefix) => beasContext.QcOrders.Where(x =>
                x.ChargeId == chargeId && x.ItemCode.TrimEnd() == itemCode),
            "b" when chargeId.StartsWith(BatchChargeIdPrefix) => beasContext.QcOrders.Where(x =>
                x.ChargeId == chargeId),
            _ => beasContext.QcOrders.Where(x =>
                x.ChargeId == chargeId && x.DocumentNumber == documentNumber)
        };
    }

    private async Task<List<QcInspectionPlanDB>> LoadParallelPlansAsync(
        InspectionPlanMatch plan, string cardCode)
    {
        // The top row is the non-parallel plan row for this supplier or for any supplier (blank
        // card code). Its Level caps which parallel rows are loaded below.
        var top = await beasContext.QcInspectionPlans.FirstOrDefaultAsync(x =>
            x.ItemCode == plan.ItemCode && x.RuleId == plan.RuleId
            && x.ParallelRow == null
            && ((x.CardCode ?? "").Trim() == cardCode || (x.CardCode ?? "").Trim() == ""));

        // Without a top row there is no level to cap by, so no rows are returned at all.
        if (top == null)
            return [];

        // Non-parallel rows and rows with a positive ParallelRow are kept. Rows with a ParallelRow
        // of zero or less are left out.
        var rows = await beasContext.QcInspectionPlans
            .Where(x => x.ItemCode == plan.ItemCode && x.RuleId == plan.RuleId && x.Level <= top.Level
                && (x.ParallelRow == null || x.ParallelRow > 0)
                && (x.CardCode == null || x.CardCode.Trim() == cardCode || x.CardCode.Trim() == ""))
            .ToListAsync();

        return rows;
    }

    private static BeasBusiness.Models.QcOrder.QcOrderDB BuildDocumentHeader(
        DocumentOrderContext context,
        string chargeId,
        string parentChargeId,
        int documentNumber,
        int docEntry,
        QcInspectionPlanDB plan,
        string currentUser,
        DateTime now)
    {
        var request = context.Request;
        // DocEntry stands in for DocNum when the request has no DocNum.
        var docNum = request.DocNum ?? request.DocEntry;

        return new BeasBusiness.Models.QcOrder.QcOrderDB
        {
            ChargeId = chargeId,
            DocumentNumber = documentNumber,
            NodeId = "",
            DocEntry = docEntry,
            ParentChargeId = parentChargeId,
            ItemCode = context.ItemCode,
            BatchNumber = context.BatchNumber ?? "",
            OriginalWarehouse = context.WhsCode,
            Quantity = context.Line.Quantity,
            CardCode = context.Origin.CardCode,
            Project = context.Origin.Project ?? "",
            ProjectUid = context.Origin.ProjectUid,
            Type = chargeId.StartsWith(BatchChargeIdPrefix) ? "B" : context.OrderType,
            BaseType = context.OrderType switch
            {
                "T" => StockTransferBaseType,
                "W" => PurchaseReceiptBaseType,
                _ => GoodsReceiptBaseType
            },
            BaseDocEntry = request.DocEntry,
            BaseOrder = $"{docNum}/{context.Line.LineNum + 1}",
            BaseLineNumber = context.Line.LineNum,
            BaseLineNumber2 = 0,
            BaseBaseType = context.OrderType,
            InspectionOrder = plan.ItemCode,
            QcItemNumber = context.Plan.Reference?.Number,
            RuleId = string.IsNullOrWhiteSpace(context.Plan.Reference?.RuleId)
                ? null : context.Plan.Reference.RuleId.Trim(),
            QcInfo = context.Plan.Reference?.QcInfo,
            Description = context.Item.ItemName,
            UnitOfMeasure = context.Item.InventoryUoMCode,
            DrawingNumber = context.Item.DrawingNumber,
            Version = string.IsNullOrWhiteSpace(context.Line.Version)
                ? context.Item.IVersionCode?.Trim() : context.Line.Version?.Trim(),
            Info = plan.Info,
            Image1 = plan.Image1,
            Image2 = plan.Image2,
            Image3 = plan.Image3,
            UDF1 = plan.UDF1,
            UDF2 = plan.UDF2,
            UDF3 = plan.UDF3,
            UDF4 = plan.UDF4,
            ProducedDate = now,
            Release = 0,
            CorrectionFactor = 0,
            MaterialTransfer = context.Transfers ? 1 : 0,
            ProductionDocEntry = context.Origin.WorkOrderId,
            ProductionPositionId = context.Origin.WorkOrderPositionId,
            ProductionPosId = context.Origin.BomLineId,
            ClosedFlag = "N",
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };
    }

    private async Task<string> ReadWarehouseLockAsync(string whsCode)
    {
        // The settings are checked in order and the first one equal to the warehouse wins. A
        // warehouse named in none of them falls back to "einkauf".
        var temp = await systemSettings.GetValueAsync("mw_qsauftragd");
        if (!string.IsNullOrWhiteSpace(temp)
            && temp.Equals(whsCode, StringComparison.OrdinalIgnoreCase))
            return "temp";

        var projekt = await systemSettings.GetValueAsync("mw_qsauftragp");
        if (!string.IsNullOrWhiteSpace(projekt)
            && projekt.Equals(whsCode, StringComparison.OrdinalIgnoreCase))
            return "projektmanager";

        var produktion = await systemSettings.GetValueAsync("mw_qsauftragprod");
        if (!string.IsNullOrWhiteSpace(produktion)
            && produktion.Equals(whsCode, StringComparison.OrdinalIgnoreCase))
            return "produktion";

        return "einkauf";
    }

    /// <summary>
    /// Both the order-per rule and the QC warehouse, read together: (rule,
    /// QC-warehouse), the rule lowercased and defaulting to single orders, the
    /// warehouse lowercased when there is one. Once per document.
    /// </summary>
    private async Task<DocumentQcSettings> LoadDocumentQcSettingsAsync()
    {
        var map = await systemSettings.GetMapAsync(new[] { OrderPerBatchSetting, QcWarehouseSetting });

        var rule = (map.GetValueOrDefault(OrderPerBatchSetting) ?? "").Trim().ToLower();
        // A missing QC-warehouse setting stays null rather than empty.
        var qcWarehouse = map.GetValueOrDefault(QcWarehouseSetting)?.Trim().ToLower();

        // An empty or missing rule becomes "e". That value is not "i" or "b", so orders are
        // matched per document.
        return new DocumentQcSettings(rule != "" ? rule : "e", qcWarehouse);
    }

    /// <summary>
    /// What an item at a warehouse can contribute to a new, still-empty order.
    /// </summary>
    public async Task<QcOrderAvailableQuantityDto> GetAvailableQuantityAsync(
        string itemCode, string whsCode, string distNumber)
    {
        var batch = await beasContext.OdbcBatchQuantitiesNoEmptyBatches
            .Where(item => item.ItemCode == itemCode && item.WhsCode == whsCode
                && item.DistNumber == distNumber)
            .FirstOrDefaultAsync();

        // A service or non-inventory item carries no batch quantity, and a batch with nothing
        // left has no row either — the maximum falls back to 0 below.
        var item = batch is null
            ? await beasContext.JobItems
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.WhsCode == whsCode)
            : null;

        // Batch stock wins, then the item's warehouse stock. When neither row exists, the quantity
        // is 0.
        var quantity = batch?.Quantity ?? item?.Quantity ?? 0m;

        return new QcOrderAvailableQuantityDto
        {
            ChargeId = batch is not null ? $"B:{itemCode}:{distNumber}" : $"{itemCode}:{whsCode}",
            Quantity = quantity,
            ExceedsAvailable = (batch?.ExceedsAvailable ?? item?.ExceedsAvailable) == "Y"
        };
    }

    private async Task<string> ManualOrderNumberAsync(string itemCode, string requestedNumber)
    {
        // A requested number is used as given, only trimmed, and is not checked against existing
        // orders.
        if (!string.IsNullOrWhiteSpace(requestedNumber))
            return requestedNumber.Trim();

        // Existing orders are ranked as RuleId * 100 + QcItemNumber, with a missing part counting
        // as 0. For example, RuleId "3" and QcItemNumber "7" give 307, so the next number is 308.
        var series = await beasContext.QcOrders
            .Where(x => x.InspectionOrder == itemCode)
            .Select(x => (int?)(int.Parse(x.RuleId ?? "0") * 100 + int.Parse(x.QcItemNumber ?? "0")))
            .MaxAsync();

        // With no existing orders for the item, the series starts at 1.
        return ((series ?? 0) + 1).ToString(CultureInfo.InvariantCulture);
    }

    private async Task EnsureActiveSupplierAsync(string cardCode)
    {
        var supplier = await beasContext.OdbcBusinessPartners
            .FirstOrDefaultAsync(bp => bp.CardCode == cardCode);

        // Only card types "S" or "L" pass, and only when they are active and have no ValidTo date.
        // An unknown card code fails this check and throws.
        if ((supplier?.CardType == "S" || supplier?.CardType == "L")
            && supplier.IsNotActive == "N" && supplier.ValidTo is null)
            return;

        throw new InvalidOperationException(
            $"A QC order can only be raised for an active, non-server supplier, '{cardCode}' is not one.");
    }

    public async Task<QcSampleCreatedDto> AddSampleAsync(
        string chargeId, int documentNumber, string currentUser)
    {
        // A serializable transaction keeps the sample-number read and the inserts together when
        // two samples are added at once. A non-relational provider gets no transaction, and the
        // steps then run without one.
        var transaction = beasContext.Database.IsRelational()
            ? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable)
            : null;

        try
        {
            var header = await QcOrderSampleChanges.LoadOpenOrderAsync(
                beasContext, chargeId, documentNumber);

            // The sample's positions come from the plan named by InspectionOrder, so an order
            // without one cannot take a sample.
            var itemCode = (header.InspectionOrder ?? "").Trim();

            if (itemCode == "")
                throw new InvalidOperationException(
                    $"QC Order '{chargeId}' has no inspection plan to take the sample's positions from.");

            // Rule and card code are lowercased before the position lookup.
            var ruleId = (header.RuleId ?? "").Trim().ToLower();
            var cardCode = (header.CardCode ?? "").Trim().ToLower();

            // Only sampling positions are copied into the new sample.
            var positions = await LoadPositionsAsync(itemCode, ruleId, cardCode, samplingOnly: true);

            var sample = await NextSampleNumberAsync(chargeId, documentNumber);
            var now = DateTime.Now;

            var lines = positions
                .Select(position => BuildLine(header, sample, position, now))
                .ToList();

            // The sample row and its lines are staged together and written by one SaveChanges, so
            // a failure leaves neither on disk.
            beasContext.QcOrderMeasurements.Add(BuildSample(header, sample, currentUser, now));

            beasContext.QcOrderLines.AddRange(lines);
            await beasContext.SaveChangesAsync();

            if (transaction is not null)
                await transaction.CommitAsync();

            return new QcSampleCreatedDto
            {
                ChargeId = header.ChargeId,
                DocumentNumber = header.DocumentNumber,
                NodeId = sample.ToString(),
                LineCount = lines.Count
            };
        }
        finally
        {
            // Disposing a transaction that was never committed rolls it back, which covers every
            // exception thrown above.
            if (transaction is not null)
                await transaction.DisposeAsync();
        }
    }

    private async Task<int> NextSampleNumberAsync(string chargeId, int documentNumber)
    {
        var existing = await beasContext.QcOrderMeasurements
            .Where(m => m.ChargeId == chargeId && m.DocumentNumber == documentNumber)
            .Select(m => m.NodeId)
            .ToListAsync();

        // NodeIds that do not parse count as 0. For example, "1", "2" and " 3 " give 4, and no
        // samples at all gives 1.
        return existing
            .Select(number => int.TryParse(number.Trim(), out var parsed) ? parsed : 0)
            .DefaultIfEmpty(0)
            .Max() + 1;
    }

    private const decimal DefaultQuantityTo = 9999999m;

    /// <summary>
    /// One inspection plan the generator creates an order for: the plan row itself, the
    /// parallel-work set it was opened through (null for plans of their own), the positions
    /// from that set's assigned work-center route (they take the place of the plan's prüfmerkmal
    /// lines; the sample position appears as a line of its own in either setup), its sample
    /// count, and what it staged this run — staged, because until the order is saved nothing
    /// is on disk yet.
    /// </summary>
    private sealed record PlannedOrder(
        QcInspectionPlanDB Plan,
        int? ParallelRow,
        List<QcInspectionPlanPositionDB> Positions,
        int SampleCount,
        QcOrderPlanDocuments.Staged Documents);

    /// <summary>
    /// An order's identity: the charge ID, the parent charge ID and the document entry.
    /// </summary>
    private sealed record OrderKey(
        string ChargeId, string ParentChargeId, int DocEntry);

    /// <summary>
    /// The header fields an order takes from the joined item master — one row per
    /// document line, read once per item.
    /// </summary>
    private sealed record ItemHeaderFields(
        string ItemName, string InventoryUoMCode, string DrawingNumber, string IVersionCode);
}
