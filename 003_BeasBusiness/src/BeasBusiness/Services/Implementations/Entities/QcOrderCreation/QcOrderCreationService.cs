/*
 * Creates QC inspection orders for a stock batch and finds inspection plans for manual orders. A
 * batch request is checked against the batch's stock and the business partner, and then matched to
 * a released inspection plan. The orders are planned first: each plan's measurement positions,
 * sample count and staged document copies are loaded before any writes. Then one serializable
 * transaction checks for an open order, writes the headers, samples, lines and attachments, and
 * saves them all in one call. Counters shared across orders give them a common charge id and
 * separate DocEntry values, and any failure deletes the staged document copies.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Models.QcReference;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.QcOrders;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.ComponentModel.DataAnnotations;
using System.Data;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation;

public partial class QcOrderCreationService : IQcOrderCreationRepository
{
	private const string BatchOrderType = "C";
	private const string ManualOrderType = "U";
	private const string ManualReceiptOrderType = "M";
	private const string WorkOrderReceiptOrderType = "E";
	private const string StockTransferOrderType = "T";
	private const string PurchaseReceiptOrderType = "W";
	private const string PurchaseReceiptChargeIdPrefix = "I";
	private const string GoodsReceiptBaseType = "59";
	private const string StockTransferBaseType = "67";
	private const string PurchaseReceiptBaseType = "20";
	private const string BatchChargeIdPrefix = "B:";
	private const string BatchOrderTypeCode = "B";
	private const string ChargeIdCounterVariable = "qcccounter";
	private const string DocEntryCounterVariable = "*beas_qsfthaupt_docentry";
	private const string OrderPerBatchSetting = "qsitembatchnum";
	private const string OrderPerLine = "e";
	private const string OrderPerItemBatch = "i";
	private const string OrderPerBatch = "b";
	private const string FixedSamplingType = "F";
	private const string QcWarehouseSetting = "mw_qsauftrago";
	private const string QcWarehouseAlways = "i";
	private const string QcWarehouseOnly = "o";
	private const string QcWarehouseLock = "W";
	private const string QualityWarehouseLock = "Q";
	private const string Managed = "Y";
	private const string SupplierCardType = "S";
	private const string Yes = "Y";
	private const string DefaultLineBitmap = @"bmp\CLIPEMPT.png";
	private const string SampleDistNumber = "";
	private const int MaxSampleCount = 200;

	/// <summary>
	/// The database context is shared by every query, counter and write in the class, so everything
	/// added to it is saved by the single SaveChangesAsync in WriteOrdersAsync.
	/// </summary>
	private readonly BeasDbContext beasContext;
	private readonly IFileStoreRootsRepository roots;
	private readonly ISystemSettingsRepository systemSettings;

	public QcOrderCreationService(BeasDbContext beasContext, IFileStoreRootsRepository roots, ISystemSettingsRepository systemSettings)
	{
		this.beasContext = beasContext;
		this.roots = roots;
		this.systemSettings = systemSettings;
	}

	/// <inheritdoc />
	public async Task<QcOrderFromBatchResultDto> CreateFromBatchAsync(QcOrderFromBatchRequestDto request, string currentUser)
	{
		var (batch, batchStock, item) = await LoadBatchAndItemAsync(request);

		// A missing quantity defaults to the whole batch stock. With a stock of 50, a quantity of
		// 0 or 51 is rejected, while 50 or none is accepted.
		var quantity = request.Quantity ?? batchStock;
		if (quantity <= 0 || quantity > batchStock)
			throw new ValidationException($"The quantity must be greater than zero and at most the batch's stock ({batchStock}).");

		// A blank card code is allowed and means no business partner. A non-blank one must exist,
		// or EntityNotFoundException is thrown before any plan lookup.
		var cardCode = (request.CardCode ?? "").Trim();
		if (cardCode != "" && !await beasContext.BusinessPartners.AnyAsync(bp => bp.CardCode == cardCode))
			throw new EntityNotFoundException("BUSINESS_PARTNER", cardCode);

		var plan = await FindInspectionPlanAsync(request.ItemCode, request.WhsCode, quantity, batch.Version, BatchOrderType, cardCode);

		// The open-order check runs inside the transaction so that two concurrent requests for the
		// same batch cannot both pass it before either one writes.
		return await CreateOrdersAsync(BatchOrderType, plan, quantity, cardCode, currentUser,
			checkInsideTransaction: () => EnsureNoOpenOrderAsync(request),
			buildHeader: (key, orderPlan, now) => BuildHeader(key, request, quantity, cardCode, batch, item, plan.Reference, orderPlan, currentUser, now));
	}

	/// <summary>
	/// Copies the batch identity into a result and adds the charge id, DocEntry and optional error
	/// message.
	/// </summary>
	private static QcOrderFromBlockedBatchDto ToBlockedBatchResult(QcOrderFromBatchRequestDto batch, string? chargeId, int? docEntry, string? error = null) =>
		new()
		{
			ItemCode = batch.ItemCode,
			DistNumber = batch.DistNumber,
			WhsCode = batch.WhsCode,
			ChargeId = chargeId,
			DocEntry = docEntry,
			Error = error,
		};

	/// <summary>
	/// Planning and resolving the creator happen before the transaction starts, so the reads and
	/// the document staging do not hold serializable locks. The timestamp is taken once and shared
	/// by every order written.
	/// </summary>
	private async Task<QcOrderFromBatchResultDto> CreateOrdersAsync(
		string orderType, InspectionPlanMatch plan, decimal quantity, string cardCode, string currentUser,
		Func<Task>? checkInsideTransaction, Func<OrderKey, QcInspectionPlanDB, DateTime, QcOrderDB> buildHeader)
	{
		var documents = new QcOrderPlanDocuments(beasContext, roots);

		try
		{
			var plannedOrders = await PlanOrdersAsync(plan, quantity, cardCode, documents);
			var creator = await QcOrderCreatorStamp.ResolveAsync(beasContext, currentUser);
			var now = DateTime.Now;

			// Non-relational providers, such as the in-memory provider, have no transactions, so
			// the writes then run without one.
			var transaction = beasContext.Database.IsRelational()
				? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable)
				: null;

			try
			{
				if (checkInsideTransaction != null)
					await checkInsideTransaction();

				// If the check or the writes throw, CommitAsync is skipped. Disposing an
				// uncommitted EF Core transaction rolls it back.
				var ownOrder = await WriteOrdersAsync(orderType, plannedOrders, plan.Reference, creator, currentUser, now, documents, buildHeader);

				if (transaction != null)
					await transaction.CommitAsync();

				return ownOrder;
			}
			finally
			{
				if (transaction != null)
					await transaction.DisposeAsync();
			}
		}
		catch
		{
			// Any exception, whether from planning, the check or the writes, removes the document
			// copies staged so far, and then the exception is rethrown unchanged.
			documents.DeleteCopies();
			throw;
		}
	}

	private async Task<List<PlannedOrder>> PlanOrdersAsync(InspectionPlanMatch plan, decimal quantity, string cardCode, QcOrderPlanDocuments documents)
	{
		// The rule id and card code are trimmed and lowercased so they compare against the
		// lowercased values in LoadPositionsAsync.
		var orderRule = (plan.Reference?.RuleId ?? "").Trim().ToLower();
		var orderCardCode = cardCode.ToLower();
		var linkedPlans = await LoadParallelPlansAsync(plan, orderCardCode);
		// A lone order gets no parallel row, so its charge id has no suffix. With parallel plans,
		// the own order becomes row 1.
		int? ownRow = linkedPlans.Count > 0 ? 1 : null;
		// The requested plan is always planned first, so WriteOrdersAsync returns the order built
		// from it. Only this plan must have applicable positions.
		var plannedOrders = new List<PlannedOrder>(1)
		{
			await PlanOrderAsync(plan.Plan, ownRow, quantity, orderRule, orderCardCode, documents, requirePositions: true)
		};

		for (var index = 0; index < linkedPlans.Count; index++)
		{
			var linkedPlan = linkedPlans[index];
			if (linkedPlan == null)
				continue;

			// Rows come from the list index, so a skipped null entry still uses up a number. For
			// linked plans [A, null, B], A gets row 2 and B gets row 4.
			var parallelRow = index + 2;
			plannedOrders.Add(await PlanOrderAsync(linkedPlan, parallelRow, quantity, orderRule, orderCardCode, documents, requirePositions: false));
		}

		return plannedOrders;
	}

	private async Task<PlannedOrder> PlanOrderAsync(QcInspectionPlanDB orderPlan, int? parallelRow, decimal quantity, string orderRule, string orderCardCode, QcOrderPlanDocuments documents, bool requirePositions)
	{
		var positions = await LoadPositionsAsync(orderPlan.ItemCode, orderRule, orderCardCode, requirePositions);
		var sampleCount = await ResolveSampleCountAsync(orderPlan, quantity);
		var staged = await documents.StageAsync(orderPlan, orderCardCode, orderRule);
		return new PlannedOrder(orderPlan, parallelRow, positions, sampleCount, staged);
	}

	private async Task<QcOrderFromBatchResultDto> WriteOrdersAsync(string orderType, IReadOnlyList<PlannedOrder> plannedOrders, QcReferenceDB? reference, QcOrderCreatorStamp.Creator creator, string currentUser, DateTime now, QcOrderPlanDocuments documents, Func<OrderKey, QcInspectionPlanDB, DateTime, QcOrderDB> buildHeader)
	{
		var counters = new BeasSetupCounters(beasContext);
		// One charge id is drawn for the whole group. Each order then gets its own DocEntry from
		// NextOrderKeyAsync.
		var chargeId = await NextChargeIdAsync(orderType, counters);
		QcOrderFromBatchResultDto? ownOrder = null;

		foreach (var planned in plannedOrders)
		{
			var key = await NextOrderKeyAsync(chargeId, planned.ParallelRow, counters);
			var header = buildHeader(key, planned.Plan, now);
			QcOrderCreatorStamp.Apply(header, creator);

			var lineCount = await AddOrderAsync(header, planned, documents, counters, currentUser, now);
			// The reference's measurement counter goes up once for each order written, not once
			// for each request, and the error counter is reset to zero.
			CountMeasurement(reference);

			if (ownOrder == null)
				ownOrder = ToResult(key, header, planned, lineCount);
		}

		await beasContext.SaveChangesAsync();
		// The list always holds the own order, so ownOrder has been set by the time the loop ends.
		return ownOrder!;
	}

	private async Task<OrderKey> NextOrderKeyAsync(string chargeId, int? parallelRow, BeasSetupCounters counters)
	{
		// For a drawn charge id X, row null gives X with no parent, row 1 gives X-1 with no
		// parent, and row 3 gives X-3 with parent X-1.
		var orderChargeId = parallelRow == null ? chargeId : $"{chargeId}-{parallelRow}";
		var parentChargeId = parallelRow is > 1 ? $"{chargeId}-1" : "";

		return new OrderKey(orderChargeId, parentChargeId, await NextDocEntryAsync(counters));
	}

	private async Task<int> AddOrderAsync(QcOrderDB header, PlannedOrder planned, QcOrderPlanDocuments documents, BeasSetupCounters counters, string currentUser, DateTime now)
	{
		// Lines are built before the header is added. The returned count is the number of lines,
		// not the number of samples or attachments.
		var lines = BuildLines(header, planned.SampleCount, planned.Positions, now);

		beasContext.QcOrders.Add(header);
		beasContext.QcOrderMeasurements.AddRange(BuildSamples(header, planned.SampleCount, currentUser, now));
		beasContext.QcOrderLines.AddRange(lines);
		beasContext.QcOrderAttachments.AddRange(await documents.AttachAsync(header, planned.Documents, counters));
		return lines.Count;
	}

	private static void CountMeasurement(QcReferenceDB? reference)
	{
		if (reference == null)
			return;

		// A null counter counts as zero, so the first measurement stores 1.
		reference.QcCounterMeasurement = (reference.QcCounterMeasurement ?? 0) + 1;
		reference.QcErrorMeasurement = 0;
	}

	private static QcOrderFromBatchResultDto ToResult(OrderKey key, QcOrderDB header, PlannedOrder planned, int lineCount) =>
		new()
		{
			ChargeId = header.ChargeId,
			DocumentNumber = header.DocumentNumber,
			NodeId = header.NodeId,
			DocEntry = key.DocEntry,
			InspectionOrder = planned.Plan.ItemCode,
			SampleCount = planned.SampleCount,
			LineCount = lineCount,
		};

	/// <inheritdoc />
	public async Task<QcOrderPlanProposalDto> FindPlanProposalAsync(string itemCode, string? cardCode, string whsCode, decimal quantity, string version)
	{
		try
		{
			// Blank warehouse and card code inputs are normalised to empty strings before
			// matching.
			var match = await FindInspectionPlanAsync(itemCode, (whsCode ?? "").Trim(), quantity, version, ManualOrderType, (cardCode ?? "").Trim());
			return new QcOrderPlanProposalDto { InspectionOrder = match.Plan.ItemCode, PlanInfo = match.Plan.Info?.Trim(), ItemInfo = match.Reference?.Info?.Trim() };
		}
		catch (InvalidOperationException)
		{
			// When no plan matches, a proposal with a null inspection order is returned instead of
			// an error.
			return new QcOrderPlanProposalDto { InspectionOrder = null };
		}
	}

	/// <summary>
	/// Builds a manual order header. Request fields override item and plan defaults where they are
	/// set. The base type is the batch code when a batch number is given and the manual code
	/// otherwise, and MaterialTransfer stores the transfers flag as 1 or 0.
	/// </summary>
	private static QcOrderDB BuildManualHeader(OrderKey key, QcOrderManualRequestDto request, string itemCode, string batchNumber, string cardCode, string whsCode, ItemHeaderFields item, QcReferenceDB? reference, QcInspectionPlanDB orderPlan, bool transfers, string currentUser, DateTime now) =>
		new()
		{
			ChargeId = key.ChargeId,
			DocumentNumber = 0,
			NodeId = "",
			DocEntry = key.DocEntry,
			ParentChargeId = key.ParentChargeId,
			ItemCode = itemCode,
			BatchNumber = batchNumber,
			OriginalWarehouse = whsCode,
			Quantity = request.Quantity,
			CardCode = cardCode,
			Project = "",
			Type = ManualOrderType,
			BaseType = batchNumber != "" ? BatchOrderTypeCode : ManualOrderType,
			BaseDocEntry = 0,
			BaseOrder = batchNumber,
			BaseLineNumber = 0,
			BaseLineNumber2 = 0,
			BaseBaseType = ManualOrderType,
			InspectionOrder = orderPlan.ItemCode,
			QcItemNumber = reference?.Number,
			RuleId = string.IsNullOrWhiteSpace(reference?.RuleId) ? null : reference!.RuleId!.Trim(),
			Description = request.Description?.Trim() ?? item.ItemName,
			UnitOfMeasure = item.InventoryUoMCode,
			DrawingNumber = request.DrawingNumber?.Trim() ?? item.DrawingNumber,
			Version = (string.IsNullOrWhiteSpace(request.Version) ? item.IVersionCode : request.Version)?.Trim(),
			QcInfo = reference?.QcInfo,
			Info = orderPlan.Info,
			Image1 = orderPlan.Image1,
			Image2 = orderPlan.Image2,
			Image3 = orderPlan.Image3,
			UDF1 = request.UDF1 ?? orderPlan.UDF1,
			UDF2 = request.UDF2 ?? orderPlan.UDF2,
			UDF3 = request.UDF3 ?? orderPlan.UDF3,
			UDF4 = request.UDF4 ?? orderPlan.UDF4,
			ProducedDate = now,
			Release = 0,
			CorrectionFactor = 0,
			MaterialTransfer = transfers ? 1 : 0,
			ProductionDocEntry = 0,
			ProductionPositionId = 0,
			ProductionPosId = 0,
			ClosedFlag = "N",
			CreatedTimestamp = now,
			CreatedUser = currentUser,
			ModifiedTimestamp = now,
			ModifiedUser = currentUser,
		};

	private async Task EnsureNoOpenOrderAsync(QcOrderFromBatchRequestDto request)
	{
		// Stored values are right-trimmed and request values are compared as given. Orders flagged
		// "J" or "Y" count as closed, and any other flag, including null, counts as open.
		if (await beasContext.QcOrders.AnyAsync(x => x.ItemCode.TrimEnd() == request.ItemCode && (x.BatchNumber ?? "").TrimEnd() == request.DistNumber && (x.OriginalWarehouse ?? "").TrimEnd() == request.WhsCode && (x.ClosedFlag ?? "").TrimEnd() != "J" && (x.ClosedFlag ?? "").TrimEnd() != "Y"))
			throw new InvalidOperationException($"Batch '{request.DistNumber}' in warehouse '{request.WhsCode}' already has an open QC order.");
	}

	private async Task<List<QcInspectionPlanPositionDB>> LoadPositionsAsync(string planItemCode, string orderRule, string orderCardCode, bool requirePositions)
	{
		// A position applies when its card code and rule id are each either blank or equal to the
		// order's value, ignoring case and outer spaces. Only positions with an empty customer id
		// are read, sorted by sort id and then position id.
		var positions = await beasContext.QcInspectionPlanPositions.AsNoTracking()
			.Where(p => p.ItemCode == planItemCode && p.CustomerId == ""
				&& ((p.CardCode ?? "").Trim() == "" || (p.CardCode ?? "").Trim().ToLower() == orderCardCode)
				&& ((p.RuleId ?? "").Trim() == "" || (p.RuleId ?? "").Trim().ToLower() == orderRule))
			.OrderBy(p => p.SortId).ThenBy(p => p.PositionId)
			.ToListAsync();

		if (positions.Count > 0 || !requirePositions)
			return positions;

		// The plan is queried again without the card and rule filters so the error can tell a plan
		// with no positions apart from one whose positions all belong to other rules or partners.
		var missingFor = await beasContext.QcInspectionPlanPositions.AsNoTracking()
			.AnyAsync(p => p.ItemCode == planItemCode && p.CustomerId == "");

		throw new InvalidOperationException(missingFor
			? $"None of the measurement positions of inspection plan '{planItemCode}' applies to this order (Item Rule / Business Partner)."
			: $"Inspection plan '{planItemCode}' has no measurement positions.");
	}

	private async Task<InspectionPlanMatch> FindInspectionPlanAsync(string itemCode, string whsCode, decimal quantity, string? version, string orderType, string? cardCode)
	{
		// Plan validity is checked against today's date, and the order type decides which plans
		// can apply.
		var match = await ResolveInspectionPlanAsync(itemCode, quantity, DateTime.Today, orderType, cardCode, whsCode, version);
		if (match != null)
			return match;

		var orderKind = orderType == BatchOrderType ? "batch" : "manual";
		throw new InvalidOperationException($"No released inspection plan applies to a {orderKind} inspection of item '{itemCode}' in warehouse '{whsCode}'.");
	}

	private async Task<InspectionPlanMatch?> MatchSuppliedPlanAsync(string planId, string itemCode, string whsCode, decimal quantity, string? version, string? cardCode)
	{
		// The supplied plan must be released and valid now. If it is not,
		// InvalidOperationException is thrown before any automatic matching.
		var supplied = await FindReleasedPlanAsync(planId, DateTime.Now)
			?? throw new InvalidOperationException($"Inspection plan '{planId}' is not released or not valid today.");

		try
		{
			var match = await FindInspectionPlanAsync(itemCode, whsCode, quantity, version, ManualOrderType, cardCode);
			// The automatic match's reference is kept only when it found the same plan as the
			// supplied one. Otherwise, or when no plan matches, the supplied plan is used without
			// a reference.
			if (match.Plan.ItemCode.Trim() == supplied.ItemCode.Trim())
				return new InspectionPlanMatch(supplied, match.Reference);
		}
		catch (InvalidOperationException)
		{
		}

		return new InspectionPlanMatch(supplied, null);
	}

	/// <summary>
	/// A blank reference value matches any input. Otherwise the trimmed reference value must equal
	/// the input exactly, and the input itself is not trimmed.
	/// </summary>
	private static bool MatchesWhenSet(string? referenceValue, string input) =>
		string.IsNullOrWhiteSpace(referenceValue) || referenceValue.Trim() == input;
}
