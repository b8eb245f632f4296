using System.Globalization;

using BeasBusiness.Models;
using BeasBusiness.Services.Implementations.Entities.QcOrders;
using BeasBusiness.Services.Repositories.System;

using Microsoft.EntityFrameworkCore;

using System.Data;
using System.Linq;
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Models.QcReference;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Implementations.Entities.QcOrders;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation;

/// <summary>
/// Creates QC orders from an inventory document.
/// </summary>
public partial class QcOrderCreationService : IQcOrderCreationRepository
{
    /// <summary>
    /// Finds a released header plan for the given item.
    /// </summary>
    private Task<QcInspectionPlanDB?> FindReleasedPlanAsync(string planId, DateTime now)
    {
        return beasContext.QcInspectionPlans.AsNoTracking()
            .FirstOrDefaultAsync(p => p.ItemCode == planId
                && p.CustomerId == ""
                && (p.ValidFrom == null || p.ValidFrom <= now)
                && (p.ValidTo == null || p.ValidTo >= now)
                && (p.QcReleased ?? 0) == 1);
    }

    /// <summary>
    /// Allocates the order's charge ID from the persistent qcccounter variable.
    /// </summary>
    private async Task<string> NextChargeIdAsync(string prefix, BeasSetupCounters counters)
    {
        var counter = await counters.GetOrCreateAsync(ChargeIdCounterVariable);
        var next = BeasSetupCounters.Parse(counter.Value) + 1;

        var candidate = prefix + next;
        // The loop skips numbers already taken by an order or by one of its parallel sub-orders,
        // so a counter that lags the table cannot hand out a used charge ID; with prefix "Q" and
        // counter 41, if Q42 exists the result is Q43 and the counter is stored as 43.
        while (await beasContext.QcOrders.AnyAsync(UsesChargeId(candidate)))
        {
            next++;
            candidate = prefix + next;
        }

        // The counter is only changed on the tracked entity here; it is persisted by a later
        // SaveChangesAsync, inside the caller's transaction when one is open.
        counter.Value = next.ToString();
        return candidate;
    }

    /// <summary>
    /// Matches an order that uses the charge ID itself or one of the batch's parallel
    /// charge IDs (<paramref name="chargeId"/>-N). The pattern must be inlinable by EF.
    /// </summary>
    internal static Expression<Func<QcOrderDB, bool>> UsesChargeId(string chargeId)
    {
        // A plain equality plus StartsWith keeps the expression translatable to SQL; for charge ID
        // "Q42" it matches "Q42" and "Q42-1", "Q42-2", and also any other value starting with
        // "Q42-".
        var parallelPrefix = chargeId + "-";
        return x => x.ChargeId == chargeId || x.ChargeId.StartsWith(parallelPrefix);
    }

    /// <summary>
    /// Allocates the order's DocEntry from *beas_qsfthaupt_docentry.
    /// </summary>
    private async Task<int> NextDocEntryAsync(BeasSetupCounters counters)
    {
        var counter = await counters.GetOrCreateAsync(DocEntryCounterVariable);
        var fromCounter = BeasSetupCounters.Parse(counter.Value) + 1;
        var fromTable = (await beasContext.QcOrders.MaxAsync(x => x.DocEntry) ?? 0) + 1;

        // Taking the larger of counter and table maximum keeps DocEntry unique even when rows were
        // written without advancing the counter; counter 10 and table maximum 14 give 15, and the
        // counter is set to 15.
        var next = Math.Max(fromCounter, fromTable);
        counter.Value = next.ToString();
        return next;
    }

    /// <summary>
    /// Fills a QC order header from the batch request, the item's data and the plan.
    /// </summary>
    private static QcOrderDB BuildHeader(OrderKey key, QcOrderFromBatchRequestDto request,
        decimal quantity, string cardCode, Models.BatchNumber.BatchNumberDB batch, ItemHeaderFields item, QcReferenceDB? reference,
        QcInspectionPlanDB orderPlan, string currentUser, DateTime now)
    {
        return new QcOrderDB
        {
            ChargeId = key.ChargeId,
            DocumentNumber = 0,
            NodeId = "",
            DocEntry = key.DocEntry,
            ParentChargeId = key.ParentChargeId,
            ItemCode = request.ItemCode,
            BatchNumber = request.DistNumber,
            OriginalWarehouse = request.WhsCode,
            Quantity = quantity,
            CardCode = cardCode,
            Project = "",
            Type = "C",
            BaseType = "B",
            BaseDocEntry = 0,
            BaseOrder = request.DistNumber,
            BaseLineNumber = 0,
            BaseLineNumber2 = 0,
            BaseBaseType = "C",
            InspectionOrder = orderPlan.ItemCode,
            QcItemNumber = reference?.Number,
            RuleId = string.IsNullOrWhiteSpace(reference?.RuleId) ? null : reference.RuleId.Trim(),
            Description = item.ItemName,
            UnitOfMeasure = item.InventoryUoMCode,
            DrawingNumber = request.DrawingNumber == null ? item.DrawingNumber : request.DrawingNumber.Trim(),
            Version = (string.IsNullOrWhiteSpace(batch.Version) ? item.IVersionCode : batch.Version)?.Trim(),
            QcInfo = string.IsNullOrWhiteSpace(request.QcInfo) ? reference?.QcInfo : request.QcInfo,
            Info = orderPlan.Info,
            Image1 = orderPlan.Image1,
            Image2 = orderPlan.Image2,
            Image3 = orderPlan.Image3,
            UDF1 = orderPlan.UDF1,
            UDF2 = orderPlan.UDF2,
            UDF3 = orderPlan.UDF3,
            UDF4 = orderPlan.UDF4,
            ProducedDate = now,
            Release = 0,
            CorrectionFactor = 0,
            MaterialTransfer = 0,
            ProductionDocEntry = 0,
            ProductionPositionId = 0,
            ProductionPosId = 0,
            ClosedFlag = "N",
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };
    }

    /// <summary>
    /// Creates one empty measurement row per sample.
    /// </summary>
    private static List<QcOrderMeasurementDB> BuildSamples(QcOrderDB header, int sampleCount, string currentUser, DateTime now)
    {
        // A sample count of zero or less yields no samples and, in BuildLines, no lines.
        var samples = new List<QcOrderMeasurementDB>(sampleCount);
        for (var sample = 1; sample <= sampleCount; sample++)
        {
            samples.Add(BuildSample(header, sample, currentUser, now));
        }
        return samples;
    }

    private static QcOrderMeasurementDB BuildSample(QcOrderDB header, int sample, string currentUser, DateTime now) => new()
    {
        ChargeId = header.ChargeId,
        DocumentNumber = header.DocumentNumber,
        NodeId = sample.ToString(),
        DocEntry = header.DocEntry,
        InspectionFlag = "O",
        DistNumber = "",
        ProductionMeasurement = 0,
        CreatedTimestamp = now,
        CreatedUser = currentUser,
        ModifiedTimestamp = now,
        ModifiedUser = currentUser,
    };

    /// <summary>
    /// Creates one line per plan position for each sample.
    /// </summary>
    private static List<QcOrderLineDB> BuildLines(QcOrderDB header, int sampleCount,
        IReadOnlyList<QcInspectionPlanPositionDB> positions, DateTime now)
    {
        var lines = new List<QcOrderLineDB>(sampleCount * positions.Count);
        for (var sample = 1; sample <= sampleCount; sample++)
        {
            foreach (var position in positions)
            {
                // Sample numbers start at 1, so with OnlyAllMeasuredPosition 3 the position
                // appears on samples 1, 4, 7 and so on.
                if (!IsMeasuredOnSample(position, sample))
                {
                    // Only-at-all-measured positions are measured on every n-th sample only.
                    continue;
                }
                lines.Add(BuildLine(header, sample, position, now));
            }
        }
        return lines;
    }

    private static QcOrderLineDB BuildLine(QcOrderDB header, int sample,
        QcInspectionPlanPositionDB position, DateTime now) => new()
        {
            QcOrder = null!,
            ChargeId = header.ChargeId,
            DocumentNumber = header.DocumentNumber,
            NodeId = sample.ToString(),
            PositionId = position.PositionId,
            DocEntry = header.DocEntry,
            PositionText = string.IsNullOrWhiteSpace(position.PositionText) ? position.PositionId.ToString() : position.PositionText,
            SortId = position.SortId,
            QualityStandardId = position.QualityStandardId,
            Description = position.Description,
            MinValue = position.MinValue,
            MaxValue = position.MaxValue,
            TargetValue = position.TargetValue,
            UnitOfMeasure = position.UnitOfMeasure,
            Relevant = position.Relevant,
            PrintFlag = position.PrintFlag,
            MeasuredValue = 0m,
            MeasuredValueText = "",
            Ok = "N",
            QcPickList = position.QcPickList,
            GroupId = position.GroupId,
            ReleaseAutomatic = position.ReleaseAutomatic,
            ManualRelease = position.ManualRelease,
            Type = position.Type,
            ToolId = position.ToolId,
            Bitmap = position.Bitmap ?? DefaultLineBitmap,
            ColorId = position.ColorId ?? 0,
            UDF1 = position.UDF1,
            UDF2 = position.UDF2,
            UDF3 = position.UDF3,
            UDF4 = position.UDF4,
            ProductionDocEntry = 0,
            ProductionPositionId = 0,
            ProductionPosId = 0,
            ModifiedTimestamp = now
        };

    /// <summary>
    /// An only-at-all-measured position is measured on every <c>OnlyAllMeasuredPosition</c>-th sample.
    /// </summary>
    private static bool IsMeasuredOnSample(QcInspectionPlanPositionDB position, int sample)
    {
        var onlyEvery = position.OnlyAllMeasuredPosition ?? 0;
        // Null, zero or negative means the position is measured on every sample.
        return onlyEvery <= 0 || (sample - 1) % onlyEvery == 0;
    }

    /// <summary>
    /// Generates QC orders for every inventory document line that has an applicable inspection plan.
    /// </summary>
    public async Task<QcOrderFromInventoryDocumentResult> CreateFromInventoryDocumentAsync(
        QcOrderFromInventoryDocumentRequest request, string currentUser)
    {
        var settings = await LoadDocumentQcSettingsAsync();
        var creator = await QcOrderCreatorStamp.ResolveAsync(beasContext, currentUser);
        var created = new List<QcOrderCreatedFromDocument>();
        var failures = new List<QcOrderDocumentLineFailure>();
        var linesWithExistingOrder = new List<int>();
        var linesDecidedByClosedOrder = new List<int>();

        foreach (var line in request.Lines)
        {
            try
            {
                var orders = await WriteLineOrdersAsync(request, line, settings, creator, currentUser);
                created.AddRange(orders.Created);
                // An open own order takes precedence; a closed own order is only reported when no
                // open one exists.
                if (orders.Existing.OwnOpen)
                {
                    linesWithExistingOrder.Add(line.LineNum);
                }
                else if (orders.Existing.Own)
                {
                    linesDecidedByClosedOrder.Add(line.LineNum);
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Entities added or modified by the failed line would otherwise be saved with the
                // next line's SaveChangesAsync, so they are discarded and the next line starts
                // from a clean tracker.
                beasContext.ChangeTracker.Clear();
                failures.Add(new QcOrderDocumentLineFailure(line.LineNum, e.Message));
            }
        }

        return new QcOrderFromInventoryDocumentResult(created, failures)
        {
            LinesWithExistingOrder = linesWithExistingOrder,
            LinesDecidedByClosedOrder = linesDecidedByClosedOrder,
        };
    }

    /// <summary>
    /// Read-only counterpart of CreateForDocumentLineAsync: determines whether a receipt
    /// line would create an order, without writing or counting. Single inspection plan only
    /// (the order target has no single-material target to resolve parallel plans for).
    /// </summary>
    public async Task<bool> WouldCreateOrderForDocumentLineAsync(
        string orderType, DateTime documentDate, QcOrderInventoryDocumentLine line)
    {
        var settings = await LoadDocumentQcSettingsAsync();
        // countReceipt false evaluates the counter without incrementing or saving it, so the probe
        // leaves the receipt counter unchanged.
        return await ResolveDocumentLinePlanAsync(orderType, documentDate, line, settings, countReceipt: false) != null;
    }

    /// <summary>
    /// Determines whether a document line qualifies for an order: order type, warehouse lock,
    /// origin, inspection plan, receipt counter and warehouse rule. Returns null otherwise.
    /// </summary>
    /// <param name="countReceipt">
    /// False for the read-only probe (order-target preview): the receipt counter must not advance.
    /// </param>
    private async Task<DocumentLinePlan?> ResolveDocumentLinePlanAsync(string orderType, DateTime documentDate,
        QcOrderInventoryDocumentLine line, DocumentQcSettings settings, bool countReceipt)
    {
        var itemCode = line.ItemCode.Trim();
        var whsCode = line.WarehouseCode.Trim();
        var warehouseLock = await GetWarehouseBeasLockedAsync(whsCode);

        // For order types M and T the warehouse lock check runs before anything else, so lines in
        // other warehouses stop here without touching the receipt counter.
        if (orderType == "M" || orderType == "T")
        {
            // Only locations with warehouse lock "W" (fresh goods) or "Q" (under inspection)
            // get an order.
            var inspectionWarehouse = warehouseLock == "W" || warehouseLock == "Q";
            // "i" takes every receipt warehouse; otherwise the warehouse must be locked "W" or "Q".
            if ((settings.QcWarehouseRule ?? "") != "i" && !inspectionWarehouse)
            {
                return null;
            }
        }

        var origin = await GetDocumentLineOriginAsync(orderType, line);

        // A purchase receipt line from a work order resolves to the work order's inspection plan:
        // the plan the work order's own buildup carried (identified by PLAN_ID), not the
        // item's current plan, which may have been re-assigned since.
        var plan = origin.WorkOrderPlanId != ""
            ? await FindWorkOrderPlanAsync(origin.WorkOrderPlanId)
            : await ResolveInspectionPlanAsync(itemCode, line.Quantity, documentDate,
                orderType, origin.CardCode, whsCode, line.Version);
        if (plan == null)
        {
            return null;
        }

        // Receipt counter counts every evaluated receipt line, even one whose order already exists.
        if (countReceipt ? !await IsReceiptDueForInspectionAsync(plan) : !IsReceiptDue(plan))
        {
            return null;
        }

        // The warehouse rule applies only to lines with a warehouse.
        if (whsCode != "")
        {
            // A missing setting behaves as "o"; every other rule value lets the line through at
            // this point.
            var warehouseOperation = settings.QcWarehouseRule ?? "o";
            if (warehouseOperation == "o" && warehouseLock != "W")
            {
                // Default "o": only warehouse lock "W" gets an order.
                return null;
            }
        }

        return new DocumentLinePlan(plan, origin, warehouseLock);
    }

    /// <summary>
    /// Persists every parallel inspection plan's order (primary plan first) atomically.
    /// </summary>
    private async Task<DocumentLineOrders> WriteDocumentOrdersAsync(DocumentOrderContext context,
        string chargeId, QcOrderCreatorStamp.Creator creator, string currentUser)
    {
        // Parallel inspection plans (multiple material for the same customer): one QC
        // order per plan. With more than one plan each order gets the sub-charge ID
        // "<chargeId>-<index>"; further plans point to the first one as their parent —
        // the receipt counter counted this line once, parallel orders share it.
        var plan = context.Plan.Plan;
        // The primary plan is always first in the list, which makes it index 0 and the parent
        // "<chargeId>-1" of any further plan.
        var parallel = await LoadParallelPlansAsync(context.Plan, context.Origin.CardCode);
        var plans = new List<QcInspectionPlanDB>(1 + parallel.Count) { plan };
        plans.AddRange(parallel);

        var orderRule = (context.Plan.Reference?.RuleId ?? "").Trim().ToLower();
        var now = DateTime.Now;

        // Allocate, write and commit every plan in ONE transaction: concurrent generation calls
        // can never be allocated the same DocEntry — the second call's transaction waits
        // for the first one's commit and then allocates the next value.
        await using var transaction = beasContext.Database.IsRelational()
            ? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable)
            : null;

        var counters = new BeasSetupCounters(beasContext);
        var documentNumber = context.Request.DocEntry;
        var created = new List<QcOrderCreatedFromDocument>();
        var existing = ExistingOrders.None;

        for (var index = 0; index < plans.Count; index++)
        {
            var orderPlan = plans[index];
            // With one plan the charge ID stays unsuffixed; with two plans they become
            // "<chargeId>-1" and "<chargeId>-2", the second naming the first as parent.
            var orderChargeId = plans.Count > 1 ? $"{chargeId}-{index + 1}" : chargeId;
            var parentChargeId = index > 0 ? chargeId + "-1" : "";

            // The batch order number persists across receipts: chain the new order to the
            // batch's latest existing order, continuing its document number.
            if (index == 0 && chargeId.StartsWith(BatchChargeIdPrefix))
            {
                documentNumber = (await beasContext.QcOrders
                    .Where(x => x.ChargeId == orderChargeId)
                    .MaxAsync(x => (int?)x.DocumentNumber) ?? 0) + 1;
            }

            existing = await CheckIfOrderExistsByChargeIdItemCodeAndDocNumberAsync(orderChargeId, context.ItemCode, documentNumber, context.OrderPerBatch);
            // An existing order for any plan stops the loop, so plans after it get no order while
            // orders already written for earlier plans are still committed below.
            if (existing.Any)
            {
                break;
            }

            var positions = await LoadPositionsAsync(orderPlan.ItemCode, orderRule, context.Origin.CardCode.ToLower(),
                requirePositions: index == 0);
            var sampleCount = await ResolveSampleCountAsync(orderPlan, context.Line.Quantity);
            // DocEntry is allocated inside the serializable transaction, after the existence
            // check, so a line that already has an order consumes no DocEntry.
            var docEntry = await NextDocEntryAsync(counters);
            var header = BuildDocumentHeader(context, orderChargeId, parentChargeId, documentNumber,
                docEntry, orderPlan, currentUser, now);

            QcOrderCreatorStamp.Apply(header, creator);
            var samples = BuildSamples(header, sampleCount, currentUser, now);
            // Samples copy the production references from the header after the creator stamp, so
            // they carry the header's values.
            foreach (var sampleHeader in samples)
            {
                sampleHeader.ProductionDocEntry = header.ProductionDocEntry;
                sampleHeader.ProductionPositionId = header.ProductionPositionId;
                sampleHeader.ProductionPosId = header.ProductionPosId;
            }

            beasContext.QcOrders.Add(header);
            beasContext.QcOrderMeasurements.AddRange(samples);
            beasContext.QcOrderLines.AddRange(BuildLines(header, sampleCount, positions, now));
            // Saving per plan makes each order's rows visible to the existence and DocEntry
            // queries of the next plan within the same transaction.
            await beasContext.SaveChangesAsync();

            // Each new order advances the reference's measurement counter and restarts its
            // error counter.
            if (context.Plan.Reference != null)
            {
                // The counter is raised once per created order, so a line with two parallel orders
                // advances it by two.
                context.Plan.Reference.QcCounterMeasurement = (context.Plan.Reference.QcCounterMeasurement ?? 0) + 1;
                context.Plan.Reference.QcErrorMeasurement = 0;
            }

            created.Add(new QcOrderCreatedFromDocument(context.Line.LineNum, orderChargeId, docEntry,
                orderPlan.ItemCode, context.BatchNumber));
        }

        // Persist the receipt counter advance — together with any freshly generated orders,
        // atomically.
        await beasContext.SaveChangesAsync();
        if (transaction != null)
        {
            // Without a relational provider there is no transaction and each SaveChangesAsync
            // stands alone.
            await transaction.CommitAsync();
        }

        return new DocumentLineOrders(created, existing);
    }

    /// <summary>
    /// Reads the inspection plan referenced directly by a work order (<c>PLAN_ID</c>).
    /// </summary>
    private async Task<InspectionPlanMatch?> FindWorkOrderPlanAsync(string planId)
    {
        var plan = await beasContext.QcInspectionPlans.AsNoTracking()
            .FirstOrDefaultAsync(p => p.ItemCode == planId && p.CustomerId == "");
        return plan == null ? null : new InspectionPlanMatch(plan, null);
    }

    /// <summary>
    /// Increments the receipt counter of the given inspection plan (every fitting receipt
    /// line is counted, even if its QC order already exists) and tells whether the receipt
    /// is inspected according to the counter.
    /// </summary>
    private async Task<bool> IsReceiptDueForInspectionAsync(InspectionPlanMatch plan)
    {
        var due = IsReceiptDue(plan);
        // The counter only moves for plans whose reference sets an interval; the due decision is
        // taken from the value before the increment.
        if ((plan.Reference?.OnlyAllPoReceipt ?? 0) > 0)
        {
            // The reference is known non-null here because the interval was read from it.
            plan.Reference!.QcCounterHeader = (plan.Reference.QcCounterHeader ?? 0) + 1;
            // Error counter restarts with every counted receipt.
            plan.Reference.QcErrorHeader = 0;
            await beasContext.SaveChangesAsync();
        }
        return due;
    }

    /// <returns>True if the inspection counter lets the given receipt line produce a QC order.</returns>
    private static bool IsReceiptDue(InspectionPlanMatch plan)
    {
        var every = plan.Reference?.OnlyAllPoReceipt ?? 0;
        if (every <= 0)
        {
            return true;
        }
        // A recorded error forces inspection of the next receipt when AllwaysAfterError is set,
        // regardless of the interval.
        if ((plan.Reference!.AllwaysAfterError ?? 0) == 1 && (plan.Reference.QcErrorHeader ?? 0) == 1)
        {
            return true;
        }
        // With interval 3, counter values 1, 4, 7 are due; a counter of 0 gives -1 % 3 = -1, so a
        // never-counted reference is not due.
        return ((plan.Reference.QcCounterHeader ?? 0) - 1) % every == 0;
    }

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

            // The plan's positions that apply to the order's rule and partner are copied into the new sample.
            var positions = await LoadPositionsAsync(itemCode, ruleId, cardCode, requirePositions: true);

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
    private sealed record PlannedOrder(
        QcInspectionPlanDB Plan,
        int? ParallelRow,
        List<QcInspectionPlanPositionDB> Positions,
        int SampleCount,
        QcOrderPlanDocuments.Staged Documents);
    private sealed record OrderKey(
        string ChargeId, string ParentChargeId, int DocEntry);
    private sealed record ItemHeaderFields(
        string ItemName, string InventoryUoMCode, string DrawingNumber, string IVersionCode);
}
