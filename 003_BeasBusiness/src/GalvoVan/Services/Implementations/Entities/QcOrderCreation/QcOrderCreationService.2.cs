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



    /// <summary>
    /// Both the order-per rule and the QC warehouse, read together: (rule,
    /// QC-warehouse), the rule lowercased and defaulting to single orders, the
    /// warehouse lowercased when there is one. Once per document.
    /// </summary>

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




    /// <summary>
    /// One inspection plan the generator creates an order for: the plan row itself, the
    /// parallel-work set it was opened through (null for plans of their own), the positions
    /// from that set's assigned work-center route (they take the place of the plan's prüfmerkmal
    /// lines; the sample position appears as a line of its own in either setup), its sample
    /// count, and what it staged this run — staged, because until the order is saved nothing
    /// is on disk yet.
    /// </summary>

    /// <summary>
    /// An order's identity: the charge ID, the parent charge ID and the document entry.
    /// </summary>

    /// <summary>
    /// The header fields an order takes from the joined item master — one row per
    /// document line, read once per item.
    /// </summary>
    // Moved here from BeasBusiness/…/QcOrderCreation/QcOrderCreationService.cs: the built class uses the version that fits its models.
	/// <inheritdoc />
	public async Task<QcOrdersFromBlockedBatchesResultDto> CreateForBlockedBatchesAsync(string currentUser, Func<Exception, string> describeRefusal)
	{
		var task = await BlockedStock.Map.LoadAsync(beasContext);
		var items = new List<QcOrderFromBlockedBatchDto>(task.Blocked.Count);

		foreach (var batchAndWarehouse in task.Blocked)
		{
			var request = new QcOrderFromBatchRequestDto
			{
				ItemCode = batchAndWarehouse.Item.Trim(),
				DistNumber = batchAndWarehouse.DistNumber.Trim(),
				WhsCode = batchAndWarehouse.WhsCode.Trim(),
				Quantity = task.Stock[batchAndWarehouse]
			};

			string chargeId;
			try
			{
				// This call commits its own transaction. The plan deactivation below is saved
				// afterwards and separately, so a failure there still leaves the order in place.
				// That is why its result carries both the charge id and the error.
				var created = await CreateFromBatchAsync(request, currentUser);
				chargeId = created.ChargeId;
			}
			catch (Exception exception)
			{
				// A refused batch is recorded and the loop moves on; one failure never stops the
				// remaining batches. What the failed order added or changed is dropped from the
				// tracker, so the next save does not write it again; the loaded positions stay tracked.
				foreach (var entry in beasContext.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList())
					entry.State = EntityState.Detached;
				items.Add(ToBlockedBatchResult(request, null, null, describeRefusal(exception)));
				continue;
			}

			try
			{
				// Index is 1-based into Positions. The entry is only deactivated when it really
				// carries the same Index, which guards against a list with gaps.
				if (task.Positions.Count >= batchAndWarehouse.Index)
				{
					var position = task.Positions[(int)batchAndWarehouse.Index - 1];
					if (position.Index == batchAndWarehouse.Index)
						position.QcInspectionPlanActive = "N";
				}

				await beasContext.SaveChangesAsync();
				items.Add(ToBlockedBatchResult(request, chargeId, null, null));
			}
			catch (Exception exception)
			{
				foreach (var entry in beasContext.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList())
					entry.State = EntityState.Detached;
				items.Add(ToBlockedBatchResult(request, chargeId, null, describeRefusal(exception)));
			}
		}

		return new QcOrdersFromBlockedBatchesResultDto { Items = items };
	}

    // Moved here from BeasBusiness/…/QcOrderCreation/QcOrderCreationService.cs: the built class uses the version that fits its models.
	/// <inheritdoc />
	public async Task<QcOrderFromBatchResultDto> CreateManualAsync(QcOrderManualRequestDto request, string currentUser)
	{
		var quantity = request.Quantity;
		if (quantity <= 0)
			throw new ValidationException("The quantity must be greater than zero.");

		var whsCode = (request.WhsCode ?? "").Trim();
		var cardCode = (request.CardCode ?? "").Trim();
		var batchNumber = (request.DistNumber ?? "").Trim();
		IReadOnlyList<ManualHeaderField> headerFields;
		try
		{
			// When no header field setup exists for this tab, the default manual header fields are
			// used instead.
			headerFields = await systemSettings.RequiredHeaderFieldsAsync(TabName.QA_PROD_ORDER.ToDbValueStatic());
		}
		catch (EntityNotFoundException)
		{
			headerFields = systemSettings.ManualHeaderFields;
		}

		// Each field is resolved only when header fields are configured; otherwise the request
		// values are used as sent.
		if (headerFields.Count > 0)
		{
			request.Version = ManualHeaders.Resolve(headerFields, ManualHeaderField.Data.VersionCode, request.Version);
			request.Revision = ManualHeaders.Resolve(headerFields, ManualHeaderField.Data.RevisionCode, request.Revision);
			request.DrawingNumber = ManualHeaders.Resolve(headerFields, ManualHeaderField.Data.DrawingNumber, request.DrawingNumber);
			request.WarehouseOfOrigin = ManualHeaders.Resolve(headerFields, ManualHeaderField.Data.WarehouseOfOrigin, request.WarehouseOfOrigin);
			request.UDF1 = ManualHeaders.Resolve(headerFields, ManualHeaderField.Data.UharticleDateField1, request.UDF1);
			request.UDF2 = ManualHeaders.Resolve(headerFields, ManualHeaderField.Data.UharticleDateField2, request.UDF2);
			request.UDF3 = ManualHeaders.Resolve(headerFields, ManualHeaderField.Data.UharticleDateField3, request.UDF3);
			request.UDF4 = ManualHeaders.Resolve(headerFields, ManualHeaderField.Data.UharticleDateField4, request.UDF4);
		}

		var item = await beasContext.Items
			.Where(i => i.ItemCode == request.ItemCode)
			.Select(i => new ItemHeaderFields
			{
				ItemCode = i.ItemCode,
				ItemName = i.ItemName,
				InventoryUoMCode = i.InventoryUoMCode,
				IVersionCode = i.IVersionCode,
				DrawingNumber = i.DrawingNumber,
				BatchOrSerial = i.BatchOrSerial,
				Manufacturer = i.Manufacturer
			})
			.FirstOrDefaultAsync()
			?? throw new EntityNotFoundException(EntityNames.Item, request.ItemCode);

		if (batchNumber != "")
		{
			var batch = await beasContext.BatchNumbers
				.Where(b => b.ItemCode == request.ItemCode && b.DistNumber == batchNumber && b.WhsCode == whsCode)
				.Select(b => new { b.DistNumber })
				.FirstOrDefaultAsync();

			if (batch == null)
				throw new EntityNotFoundException(EntityNames.BatchNumber, batchNumber);
		}

		if (cardCode != "" && !await beasContext.BusinessPartners.AnyAsync(bp => bp.CardCode == cardCode))
			throw new EntityNotFoundException(EntityNames.BusinessPartner, cardCode);

		var plan = await FindInspectionPlanAsync(request.ItemCode, whsCode, quantity, request.Version, ManualOrderType, cardCode);

		// This duplicate check runs before any transaction begins. It only considers batch orders
		// whose status is not C, D or F.
		if (batchNumber != "")
		{
			var duplicate = await beasContext.QcOrderMeasurements.AnyAsync(m =>
				m.ChargeId.StartsWith(BatchChargeIdPrefix)
				&& m.ItemCode == request.ItemCode && m.Type == BatchOrderTypeCode && m.WhsCode == whsCode
				&& m.BaseOrder == batchNumber && m.QcItemNumber == plan.Reference!.Number
				&& m.Status != "C" && m.Status != "D" && m.Status != "F");

			if (duplicate)
				throw new InvalidOperationException($"A QC order for batch '{batchNumber}' in warehouse '{whsCode}' already exists.");
		}

		return await CreateOrdersAsync(ManualOrderType, plan, quantity, cardCode, currentUser,
			checkInsideTransaction: null,
			buildHeader: (key, orderPlan, now) => BuildManualHeader(key, request, request.ItemCode, batchNumber, cardCode, whsCode, item, plan.Reference, orderPlan, headerFields.Any(f => f.Field == ManualHeaderField.Data.InboundStockTransfer), currentUser, now));
	}

    // Moved here from BeasBusiness/…/QcOrderCreation/QcOrderCreationService.cs: the built class uses the version that fits its models.
	private async Task<(BatchNumberDB Batch, decimal Stock, ItemHeaderFields Item)> LoadValidatedBatchAsync(QcOrderFromBatchRequestDto request)
	{
		var state = await BatchOrderState.LoadAsync(beasContext, request.ItemCode, request.DistNumber, request.WhsCode);

		if (state == null)
			throw new EntityNotFoundException(EntityNames.BatchNumber, request.DistNumber);

		if (state.Unreleased)
			throw new InvalidOperationException($"Batch '{request.DistNumber}' is blocked (BEARBEITUNGSSTATUS).");

		if (state.HasOpenQcOrder)
			throw new InvalidOperationException($"Batch '{request.DistNumber}' already has an open QC order.");

		return (state.Batch, state.Stock, state.Item);
	}

    // Moved here from BeasBusiness/…/QcOrderCreation/QcOrderCreationService.cs: the built class uses the version that fits its models.
	private async Task<InspectionPlanMatch?> TryFindInspectionPlanAsync(string itemCode, string whsCode, decimal quantity, string? version, string orderType, string? cardCode, DateTime referenceDate)
	{
		var orderVersion = (version ?? "").Trim();
		var thresholds = await QualifyingThresholds(itemCode, referenceDate).ToListAsync();

		// Thresholds are tried in query order, and the first plan that yields a reference wins.
		foreach (var qualifyingPlan in thresholds)
		{
			var reference = await beasContext.QcReferences.AsNoTracking().FirstOrDefaultAsync(r =>
				r.ItemCode == itemCode
				&& r.WhsCode == whsCode
				&& MatchesWhenSet(r.Version, orderVersion)
				&& MatchesWhenSet(r.FromVersion, orderVersion)
				&& MatchesWhenSet(r.ToVersion, orderVersion)
				&& (r.ExpirationDate == null || referenceDate <= r.ExpirationDate)
				&& (r.Manufacturer == "" || r.Manufacturer == qualifyingPlan.Manufacturer)
				&& (r.TopArticleClass == "" || r.TopArticleClass == qualifyingPlan.TopArticleClass)
				&& (r.QcAutomatic == null || r.QcAutomatic == 0
				|| (r.QcAutomatic == 1 && r.QcAutomaticCounter + 1 <= r.QcInspectionFor))
				&& (r.Quantity == 0 || quantity <= r.Quantity));

			// Order types other than batch and manual accept the plan even without a reference.
			if (reference != null || (orderType != BatchOrderType && orderType != ManualOrderType))
				return new InspectionPlanMatch(qualifyingPlan, reference);

			// The fallback ignores expiration and the from/to versions, but it accepts only
			// automatic references that still have runs left.
			reference = await beasContext.QcReferences.AsNoTracking().FirstOrDefaultAsync(r =>
				r.ItemCode == itemCode
				&& r.WhsCode == whsCode
				&& MatchesWhenSet(r.Version, orderVersion)
				&& (r.Quantity == 0 || quantity <= r.Quantity)
				&& (r.Manufacturer == "" || r.Manufacturer == qualifyingPlan.Manufacturer)
				&& (r.TopArticleClass == "" || r.TopArticleClass == qualifyingPlan.TopArticleClass)
				&& r.QcAutomatic == 1
				&& r.QcAutomaticCounter + 1 <= r.QcInspectionFor);

			if (reference != null)
				return new InspectionPlanMatch(qualifyingPlan, reference);
		}

		return null;
	}

    // Moved here from GalvoVan/…/QcOrderCreation/QcOrderCreationService.cs: the built class uses the version that fits its models.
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

    // Moved here from GalvoVan/…/QcOrderCreation/QcOrderCreationService.cs: the built class uses the version that fits its models.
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

    // Moved here from GalvoVan/…/QcOrderCreation/QcOrderCreationService.cs: the built class uses the version that fits its models.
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

    // Moved here from GalvoVan/…/QcOrderCreation/QcOrderCreationService.cs: the built class uses the version that fits its models.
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

        // Own final decisions (D/R): released (A) and not-accepted (N) orders, outranking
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

    // Moved here from GalvoVan/…/QcOrderCreation/QcOrderCreationService.cs: the built class uses the version that fits its models.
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

    // Moved here from GalvoVan/…/QcOrderCreation/QcOrderCreationService.cs: the built class uses the version that fits its models.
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

}
