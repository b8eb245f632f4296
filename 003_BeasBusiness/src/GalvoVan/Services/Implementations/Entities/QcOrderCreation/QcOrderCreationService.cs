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
    /// Computes the plan's sample count for the prospective order quantity.
    /// </summary>
    private async Task<int> ComputeSampleCountAsync(QcInspectionPlanDB plan, decimal quantity)
    {
        // AllOrd 1 means a fixed base plus a fixed number of samples per started unit of
        // OrderAmount, with no rounding up of the remainder.
        if (plan.AllOrd == 1)
        {
            var orderAmount = plan.OrderAmount ?? 1m;
            var allOrdValue = plan.AllOrdValue ?? 0;
            var fixedSamples = plan.FixedSamples ?? 0;
            // number of samples = allOrdValue + floor(quantity / orderAmount) * fixedSamples
            var units = orderAmount <= 0 ? 0 : (int)Math.Floor(quantity / orderAmount);
            return allOrdValue + (units * fixedSamples);
        }

        var buildupLoad = plan.BuildupLoad;
        // Every branch below multiplies by or divides by the buildup load, so a missing or zero
        // value cannot yield a sample count.
        if (buildupLoad == null || buildupLoad <= 0)
        {
            throw new InvalidOperationException(
                $"Inspection plan '{plan.ItemCode}' has no buildup load configured.");
        }

        // The machine of the first work center wins; the second is only consulted when the first
        // has no machine row.
        var queryFaqCount = await beasContext.ProductionMachines.AsNoTracking()
            .FirstOrDefaultAsync(machine => machine.MachineCode == plan.WorkCenter1)
            ?? await beasContext.ProductionMachines.AsNoTracking()
                .FirstOrDefaultAsync(machine => machine.MachineCode == plan.WorkCenter2);
        var faqCount = queryFaqCount?.FaqCount ?? 0;

        var result = quantity;
        if (queryFaqCount != null && faqCount > 0)
        {
            // Buildup host load times units per FaQ.
            var faqSingle = buildupLoad < 0 ? buildupLoad.Value * -1 : 1;
            result *= faqSingle;
        }
        else if (buildupLoad.Value < 0)
        {
            // Multiple items per buildup host.
            result *= buildupLoad.Value * -1;
        }
        else
        {
            // Multiple buildup hosts per item.
            result /= buildupLoad.Value;
        }

        // The cast truncates and the check rounds any fractional remainder up, so a fraction of a
        // sample still yields a whole sample.
        var sampleSize = (int)result;
        if ((decimal)sampleSize < result)
        {
            sampleSize++;
        }

        return sampleSize;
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
        var fromTable = (await beasContext.QcOrders.MaxAsync(x => (int?)x.DocEntry) ?? 0) + 1;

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
        var header = new QcOrderDB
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

        return header;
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
                var orders = await CreateForDocumentLineAsync(request, line, settings, creator, currentUser);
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
        var warehouseLock = await ReadWarehouseLockAsync(whsCode);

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

        var origin = await ResolveDocumentLineOriginAsync(orderType, line);

        // A purchase receipt line from a work order resolves to the work order's inspection plan:
        // the plan the work order's own buildup carried (identified by PLAN_ID), not the
        // item's current plan, which may have been re-assigned since.
        var plan = origin.WorkOrderPlanId != ""
            ? await FindWorkOrderPlanAsync(origin.WorkOrderPlanId)
            : await TryFindInspectionPlanAsync(itemCode, whsCode, line.Quantity, line.Version,
                orderType, origin.CardCode, documentDate);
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
    /// Writes the QC orders of every parallel inspection plan (primary plan first) of one
    /// receipt line — one order per plan, all committed atomically. <c>ExistingOrders.Own</c>
    /// reports a plan's own closed order (its decision outranks a purchasing order's rejection);
    /// <c>OwnOpen</c> an open own order (the line needs no order).
    /// </summary>
    private async Task<DocumentLineOrders> CreateForDocumentLineAsync(
        QcOrderFromInventoryDocumentRequest request,
        QcOrderInventoryDocumentLine line,
        DocumentQcSettings settings,
        QcOrderCreatorStamp.Creator creator,
        string currentUser)
    {
        var context = await ResolveDocumentOrderContextAsync(request, line, settings);
        // The request's prefix is used only for counter-based charge IDs; batch charge IDs always
        // use the fixed batch prefix so they stay identical across receipts.
        var chargeIdPrefix = string.IsNullOrEmpty(request.ChargeIdPrefix) ? BatchChargeIdPrefix : request.ChargeIdPrefix;
        var chargeId = context.OrderPerBatch == OrderPerBatch
            ? BatchChargeIdPrefix + context.BatchNumber
            : await NextChargeIdAsync(chargeIdPrefix, new BeasSetupCounters(beasContext));
        return await WriteDocumentOrdersAsync(context, chargeId, creator, currentUser);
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
        // can never be allocated the same DocEntry (SD-347) — the second call's transaction waits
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

            existing = await FindExistingOrdersAsync(orderChargeId, context.ItemCode, documentNumber, context.OrderPerBatch);
            // An existing order for any plan stops the loop, so plans after it get no order while
            // orders already written for earlier plans are still committed below.
            if (existing.Any)
            {
                break;
            }

            var positions = await LoadPositionsAsync(orderPlan.ItemCode, orderRule, context.Origin.CardCode.ToLower(),
                includeGeneralIfNoCustomerPositions: index == 0);
            var sampleCount = await ComputeSampleCountAsync(orderPlan, context.Line.Quantity);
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
    /// Determines the data origin of a document line from its document type and references.
    /// </summary>
    private async Task<DocumentLineOrigin> ResolveDocumentLineOriginAsync(string orderType,
        QcOrderInventoryDocumentLine line)
    {
        if (orderType == "M")
        {
            // Receipt from production: IDENTIFIER (00001) of the base delivery document.
            var baseGoodsReceipt = (line.BaseGoodsReceiptCode ?? "").Trim();
            // A reference that is empty or points to no base delivery batch row falls back to the
            // newest row for the destination batch number.
            if (baseGoodsReceipt == "" || await beasContext.BaseDelBatches.FindAsync(baseGoodsReceipt) == null)
            {
                // Fall back to matching the destination batch number, which is what production
                // writes into its own base document: this catches older orders and manual receipts.
                baseGoodsReceipt = (await beasContext.BaseDelBatches
                    .Where(d => d.Distnumber == line.DestBatchNumber)
                    .OrderByDescending(d => d.CreateDate)
                    .Select(d => d.Identifier)
                    .FirstOrDefaultAsync()) ?? "";
            }
            if (baseGoodsReceipt == "")
            {
                throw new InvalidOperationException(
                    "Goods receipt line has no base delivery document reference.");
            }

            var baseDelivery = await beasContext.ProductionDels.AsNoTracking()
                .FirstOrDefaultAsync(d => d.BdelNo == baseGoodsReceipt);
            if (baseDelivery == null)
            {
                throw new InvalidOperationException(
                    $"Base delivery document '{baseGoodsReceipt}' not found in BASE_DEL.");
            }

            // Two kinds of self-produced receipt are distinguished by MASTER_REF_MIJ:
            //   - A real work order  : a base delivery created by the new buildup application
            //     flow (ProductionOrderRelease). The packaging slip carries the new order's
            //     OrderId / ProductionOrderNumber.
            //   - An inventory origin: a base delivery a legacy generation routine wrote for an
            //     inventory origination (STUECKL) or transfer (UMBUCHUNG), where MDelNo points
            //     back to the origin document. No work order, no OrderId.
            if (baseDelivery.MasterRefMij == "AP")
            {
                return await ResolveOriginFromProductionPackagingSlipAsync(baseDelivery);
            }
            // Any MASTER_REF_MIJ other than AP, IV and IT fails the line.
            if (baseDelivery.MasterRefMij == "IV" || baseDelivery.MasterRefMij == "IT")
            {
                return await ResolveOriginFromInventoryOriginAsync(line, baseDelivery);
            }
            // Work order receipts that put material into stock use AP (above); IV/IT above are
            // inventory origins and transfers, possibly written by a legacy generation routine
            // without a work order. No other MASTER_REF_MIJ value has an order receipt.
            throw new InvalidOperationException(
                $"Base delivery document for line {line.LineNum} is of reference type " +
                $"'{baseDelivery.MasterRefMij}' which is not supported as an order receipt referecence document.");
        }

        // Order receipt (bought in).
        var cardCode = (line.CardCode ?? "").Trim();
        if (cardCode == "")
        {
            throw new InvalidOperationException(
                $"Order receipt line {line.LineNum} has no business partner code.");
        }

        var baseOrderLine = line.BaseOrderLine;
        var baseOrder = baseOrderLine?.BaseOrder;
        // The sequence lookup runs only when the line carries both source order keys; an empty
        // sequence leaves the line without a base order.
        if (baseOrderLine == null && line.SourceOrderDocEntry != null && line.SourceOrderLineNum != null)
        {
            // The QC clip arrived without the connected order line (buy-side clips carry an empty
            // JSON column 6): resolve it by SQB sequence number — the order line's Identifier =
            // the material line's QSB_FORTL = the receipt line's BASE_FORTL.
            var seq = (await beasContext.QcOrderDocLines.AsNoTracking()
                .Where(l => l.DocEntry == line.SourceOrderDocEntry && l.LineNum == line.SourceOrderLineNum)
                .Select(l => l.Sequence)
                .FirstOrDefaultAsync())?.Trim() ?? "";
            if (seq.Length > 0)
            {
                baseOrder = seq;
            }
        }

        // Either a connected order line or a resolved sequence makes this an order-based receipt;
        // only when both are missing does the base delivery path below apply.
        if (baseOrderLine != null || baseOrder != null)
        {
            var order = (baseOrder ?? "").Trim();
            if (order == "")
            {
                throw new InvalidOperationException(
                    $"Order receipt line {line.LineNum} has a base order line without an order number.");
            }

            string? assemblyNumber;
            string? deliveryBatch;
            // Only E and Y carry the work order's plan id; other order types resolve the plan from
            // the item.
            var fromWorkOrder = orderType == "E" || orderType == "Y";
            if (fromWorkOrder)
            {
                // Purchase receipt from a work order (E: material backflush, Y: goods receipt):
                // the work order's COMM.ENGINEERING row carries the delivery lot and the
                // work order's own inspection plan reference (PLAN_ID).
                var fertigung = await beasContext.QcOrderFerts.AsNoTracking()
                    .FirstOrDefaultAsync(f => f.OrderNumber == order);
                if (fertigung == null)
                {
                    throw new InvalidOperationException(
                        $"Bought in target order '{order}' of line {line.LineNum} not found in COMM.ENGINEERING.");
                }

                assemblyNumber = fertigung.AssemblyNumber;
                deliveryBatch = fertigung.DeliveryBatch;
            }
            else
            {
                var purchaseOrder = await beasContext.PurchaseOrders
                    .Where(o => o.DocNum == order && o.CardCode == cardCode)
                    .Where(o => o.DocType == null || o.DocType == "")
                    .Where(o => o.CanceledDocument == null || o.CanceledDocument != "Y")
                    .OrderByDescending(o => o.DocEntry)
                    .FirstOrDefaultAsync();
                if (purchaseOrder == null)
                {
                    throw new InvalidOperationException(
                        $"Bought in target order '{order}' with business partner '{cardCode}' " +
                        $"of line {line.LineNum} not found.");
                }

                assemblyNumber = purchaseOrder.CardName;
                deliveryBatch = purchaseOrder.NumAtCard;
            }

            return new DocumentLineOrigin(order, cardCode, assemblyNumber, "", deliveryBatch,
                WorkOrderPlanId: fromWorkOrder ? (line.BaseReference ?? "").Trim() : "");
        }

        // The goods are placed into stock before the purchase order line is booked (initial
        // release): the base delivery document carries the buildup document, the base order
        // and the delivery batch.
        var baseGoodsReceiptDocEntry = line.BaseGoodsReceiptDocEntry;
        // Zero is treated like a missing reference.
        if (baseGoodsReceiptDocEntry == null || baseGoodsReceiptDocEntry == 0)
        {
            throw new InvalidOperationException(
                $"Incoming goods document line {line.LineNum} has no base delivery document or " +
                $"order reference, although it is not booked against a purchase/inventory order.");
        }

        var baseGoodsReceiptLine = line.BaseGoodsReceiptLine ?? 0;
        var baseGoodsReceiptHeader = await beasContext.ProductionDels
            .FirstOrDefaultAsync(d => d.DocEntry == baseGoodsReceiptDocEntry);
        if (baseGoodsReceiptHeader == null || string.IsNullOrWhiteSpace(baseGoodsReceiptHeader.BdelNo))
        {
            throw new InvalidOperationException(
                $"Base delivery document {baseGoodsReceiptDocEntry}/{baseGoodsReceiptLine} of " +
                $"incoming goods document line {line.LineNum} is not known in BASE_DEL.");
        }
        if (baseGoodsReceiptHeader.MasterRefMij != "AP")
        {
            throw new InvalidOperationException(
                $"Base delivery document for line {line.LineNum} is of reference type " +
                $"'{baseGoodsReceiptHeader.MasterRefMij}', not an incoming goods document from " +
                $"a work order; an order cannot be derived from it.");
        }

        var workOrderNumber = (baseGoodsReceiptHeader.DocNum ?? "").Trim();
        if (workOrderNumber == "")
        {
            throw new InvalidOperationException(
                $"Base delivery document {baseGoodsReceiptDocEntry}/{baseGoodsReceiptLine} of " +
                $"incoming goods document line {line.LineNum} has no order number and "
                + $"could therefore not be matched against the decisions.");
        }

        // Production (buildup) order number BASE_DEL.STATUS_REF1, base document number UDF1,
        // base line number UDF2, decision base document id UDF5.
        var productionOrderNumber = (baseGoodsReceiptHeader.StatusRef1 ?? "").Trim();
        var baseDocumentNumber = (baseGoodsReceiptHeader.Udf1 ?? "").Trim();
        var baseDocumentLine = (baseGoodsReceiptHeader.Udf2 ?? "").Trim();
        var baseDocumentId = (baseGoodsReceiptHeader.Udf5 ?? "").Trim();

        string? deliveryBatchFromBaseDocument;

        // For inventory origins (UMBUCHUNG/STUECKL) the delivery batch (ARTIKEL.CHARGE) is
        // maintained directly on the base document.
        var delBatchLineNr = (await beasContext.BaseDelBatches.FirstOrDefaultAsync(batch => batch.Identifier == baseGoodsReceiptHeader.BdelNo && batch.Distnumber == line.DestBatchNumber))?.LineNr ?? 0;
        deliveryBatchFromBaseDocument = (await beasContext.Articles.FirstOrDefaultAsync(article => article.BdelNo == baseGoodsReceiptHeader.BdelNo && article.LineNr == delBatchLineNr))?.Batch;
        // For work orders the delivery batch (ARTIKEL.CHARGE) is maintained on the order by the
        // production buildup.
        var fert = await beasContext.QcOrderFerts.AsNoTracking()
            .FirstOrDefaultAsync(
                f => f.OrderNumber == workOrderNumber && f.ProductionOrderNumber == productionOrderNumber);
        if (fert == null)
        {
            throw new InvalidOperationException(
                $"Work order '{workOrderNumber}' of incoming goods document line {line.LineNum} " +
                $"has no row in COMM.ENGINEERING.");
        }

        return new DocumentLineOrigin(
            fert.OrderNumber.Trim(),
            (fert.DeliveryAddressInCaseOf ?? "").Trim(),
            fert.AssemblyNumber?.Trim(),
            (baseGoodsReceiptHeader.BdelNo ?? "").Trim(),
            deliveryBatchFromBaseDocument,
            baseDocumentNumber,
            baseDocumentLine,
            baseDocumentId,
            // Plan id the work order's buildup carried (PLAN_ID).
            WorkOrderPlanId: fert.PlanId?.Trim() ?? "");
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

    /// <summary>
    /// Searches the instances of all orders for an order instance with the given node id.
    /// </summary>
    private async Task<ExistingOrders> FindExistingOrdersAsync(string chargeId, string itemCode,
        int documentNumber, string orderPerBatch)
    {
        // Charge ID of the order(s) at hand, created from the inventory document rows.
        var headers = await beasContext.QcOrders
            .Where(x => x.ChargeId == chargeId)
            .ToListAsync();

        // Batch orders ("b"): the batch owns its orders — a further receipt of the same
        // batch must chain to the known order instead of opening a competing one.
        var provisionalDocumentNumber = documentNumber;
        // For batch orders the comparison uses the batch's highest existing document number
        // instead of the new one, so a known order of the batch is found.
        if (orderPerBatch == OrderPerBatch && chargeId.StartsWith(BatchChargeIdPrefix))
        {
            provisionalDocumentNumber = await beasContext.QcOrders
                .Where(x => x.ChargeId == chargeId)
                .MaxAsync(x => (int?)x.DocumentNumber) ?? 0;
        }

        // Lines order type (Z) assigns a cross-identifier to the part items as the other
        // destination; find the charge ID under this cross-identifier.
        var crossChargeId = await beasContext.QcOrderDocLines
            .Where(x => x.Identifier == itemCode && x.DestinationBatchNumber == chargeId)
            .Select(x => x.DestOrder.DocNum)
            .FirstOrDefaultAsync();

        // Search for instances of existing orders from the inventory document rows:
        // first via CHARGE_ID ==charge ID, then via QSB_ZIEL_CHARGE_ID ==charge ID.
        var instances = await beasContext.QcOrderInstances
            .Where(x => x.DocNum == chargeId
                || (crossChargeId != null && x.DocNum == crossChargeId))
            .ToListAsync();

        // Parallel orders (two inspection plans for one material): each parallel order owns a
        // sub-charge ID ("<chargeId>-1", ...). An order that already exists for one of these is
        // matched with out node id IDENT_NR==document number, which the instance search above
        // does not cover.
        var parallelPrefix = chargeId + "-";
        var parallelHeaders = await beasContext.QcOrders
            .Where(x => x.ChargeId.StartsWith(parallelPrefix))
            .ToListAsync();
        foreach (var existingHeader in parallelHeaders)
        {
            var existingInstances = await beasContext.QcOrderInstances.AsNoTracking()
                .Where(x => x.DocNum == existingHeader.ChargeId)
                .Where(x => x.DocNum == chargeId
                    || (crossChargeId != null && x.DocNum == crossChargeId))
                .ToListAsync();
            // A parallel header counts only when one of its instances carries its own item number.
            if (existingInstances.Any(x => x.PartNr == existingHeader.ItemCode))
            {
                headers.Add(existingHeader);
                instances.AddRange(existingInstances);
            }
        }

        // From this, the order numbers of the orders and its charge IDs can be determined.
        var positions = instances
            .Select(x => new
            {
                x.DocEntry,
                x.PartNr,
                IdentNr = beasContext.QcOrders.FirstOrDefault(
                    y => y.ChargeId == x.DocNum && y.ItemCode == x.PartNr)?.DocumentNumber ?? 0
            })
            // Filters out all order instances that do not have the same item number as the current one.
            // This happens if a plan has been modified between the issuing of QC orders.
            .Where(x => x.PartNr == itemCode)
            .Where(x => x.IdentNr == provisionalDocumentNumber)
            // Orders at item and snapshot level (same charge ID): pick one order number.
            .ToList();

        // Among several matches the newest DocEntry is returned.
        var resultEntry = positions.OrderByDescending(x => x.DocEntry).FirstOrDefault();
        if (resultEntry != null)
        {
            return new ExistingOrders(resultEntry.DocEntry, null);
        }

        // Batch orders chain to their last known (possibly closed) order: a further receipt of a
        // batch whose orders all are closed must not open a competing series.
        if (orderPerBatch == OrderPerBatch && chargeId.StartsWith(BatchChargeIdPrefix))
        {
            var batchOrder = await beasContext.QcOrders.AsNoTracking()
                .Where(x => x.ChargeId == chargeId && x.DocumentNumber == provisionalDocumentNumber)
                .Where(x => x.ItemCode == itemCode)
                .OrderByDescending(x => x.DocEntry)
                .FirstOrDefaultAsync();
            if (batchOrder != null)
            {
                return new ExistingOrders(batchOrder.DocEntry, null);
            }
        }

        // Parallel orders (different plans mapped to the same vendor): the primary order keeps
        // the charge ID and its identifier but a parallel order gets its own sub-charge ID, so
        // it no longer matches the search above. Match it by the order's own item number and
        // document number.
        foreach (var individual in headers.Where(h => h.ItemCode == itemCode).OrderByDescending(h => h.DocEntry))
        {
            var owner = await beasContext.QcOrders.AsNoTracking()
                .Where(x => x.ChargeId == chargeId && x.DocumentNumber == individual.DocumentNumber
                    && x.ItemCode == individual.ItemCode)
                .OrderByDescending(x => x.DocEntry)
                .FirstOrDefaultAsync();
            if (owner != null)
            {
                return new ExistingOrders(owner.DocEntry, null);
            }
        }

        // Own final decisions (D/R, SD-322): released (A) and not-accepted (N) orders, outranking
        // a purchasing order's A/N.
        var ownClosed = await SearchOwnClosedOrder(chargeId, itemCode, beasContext, provisionalDocumentNumber);
        if (ownClosed != null)
        {
            return new ExistingOrders(null, ownClosed);
        }

        // Opening active counter: increment when no order ID was found...
        var defCount = await beasContext.BeasSysSetups
            .FirstOrDefaultAsync(x => string.Compare(x.Variablename, "*beas_qsfthaupt_docentry") == 0);

        if (defCount != null)
        {
            // int.Parse throws on a non-numeric stored value, which fails the whole line.
            var currCount = int.Parse(defCount.Value ?? "0") + 1;
            defCount.Value = currCount.ToString();
        }

        return new ExistingOrders(null, null);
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
