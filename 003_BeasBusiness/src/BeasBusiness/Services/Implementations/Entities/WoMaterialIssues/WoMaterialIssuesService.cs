/*
 * Serves a work order's material-issue dialog. It lists bill-of-material lines and the stock that
 * can cover them, proposes picks on its own, and posts a finished plan either as goods issues or
 * as allocation transfers. Stock rows, existing stock reservations and the dialog's plan are
 * combined in a WoMaterialIssueLedger, which supplies the reserved, assigned and available figures
 * for each line and stock position. PostAsync and AllocateAsync first check the whole plan with
 * CheckPlanAsync, then post one document per group in ascending order. After each posted document
 * they draw down the reservations it consumed, and allocations also reserve the moved stock at the
 * target. An exception after at least one document was posted ends the run with the posted
 * documents kept, while reservation follow-up failures are collected as text and the run goes on.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Reservation.WoReservation;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Models.Views.WoReservationDemand;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.WoMaterialIssue;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.WoMaterialIssues
{
    /// <summary>
    /// <see cref="IWoMaterialIssuesRepository"/> interface implementation
    /// </summary>
    public class WoMaterialIssuesService : IWoMaterialIssuesRepository
    {
        #region constants

        /// <summary>
        /// Used as the default for a null storage-lock field, so a null lock flag counts as not
        /// locked.
        /// </summary>
        private const string NotLockedFlag = "N";
        /// <summary>
        /// A null Beas bin type is read as this value, so such warehouse rows do not make a
        /// warehouse count as Beas binned.
        /// </summary>
        private const string NoBeasBinType = "0";
        /// <summary>
        /// Compared against trimmed flag values; anything but exactly "Y" counts as no.
        /// </summary>
        private const string YesFlag = "Y";

        /// <summary>The pick tiers a row's warehouse can fall in.</summary>
        private const int LineWarehouseTier = 1;
        /// <summary>
        /// Lower tiers sort first, so the line's own warehouse comes before the item's default
        /// warehouse, and every other warehouse comes last.
        /// </summary>
        private const int ItemWarehouseTier = 2;
        private const int OtherWarehouseTier = 3;

        /// <summary>
        /// Key of the system setting that LoadBatchNumberFillAsync reads; its lower-cased value
        /// picks the tie-breaking sort in Order.
        /// </summary>
        private const string BatchNumberFillVariable = "fert_batchnumfill";
        /// <summary>
        /// Also returned when the setting is absent; with it, batch or serial managed lines are not
        /// auto-assigned and Order adds no tie-breaker.
        /// </summary>
        private const string NoBatchNumberFill = "n";
        /// <summary>
        /// Eligible keeps only rows whose trimmed batch status equals this; a null status counts as
        /// released.
        /// </summary>
        private const string ReleasedBatchStatus = "0";

        /// <summary>The consuming document a line can be reserved for.</summary>
        private const string WorkOrderBaseType = "wo";

        /// <summary>
        /// Both reservation queries filter on this type together with WorkOrderBaseType, so only
        /// stock reservations of work order lines are read or drawn down.
        /// </summary>
        private const string ReservationTypeStock = "S";

        /// <summary>A serial stock allows a single unit, whatever is asked.</summary>
        private const decimal SerialQuantity = 1;

        /// <summary>The text key reported for each outcome.</summary>
        private static readonly Dictionary<WoMaterialIssueAutoAssignOutcome, string> ReasonKeys =
            new()
            {
                [WoMaterialIssueAutoAssignOutcome.Assigned] = null,
                [WoMaterialIssueAutoAssignOutcome.PartiallyAssigned] = "WO_MATERIAL_ISSUE.AUTO_ASSIGN.PARTIALLY_ASSIGNED",
                [WoMaterialIssueAutoAssignOutcome.NotCovered] = "WO_MATERIAL_ISSUE.AUTO_ASSIGN.NOT_COVERED",
                [WoMaterialIssueAutoAssignOutcome.NothingOpen] = "WO_MATERIAL_ISSUE.AUTO_ASSIGN.NOTHING_OPEN",
                [WoMaterialIssueAutoAssignOutcome.SkippedBatchNumbersNotAssigned] = "WO_MATERIAL_ISSUE.AUTO_ASSIGN.BATCH_NUMBERS_NOT_ASSIGNED"
            };

        /// <summary>The warehouses a line is worked from, in pick order.</summary>
        private sealed record WarehouseTiers(string LineWarehouse, string ItemWarehouse)
        {
            /// <summary>The pick tier a row's warehouse belongs to.</summary>
            public int Of(string warehouseCode)
            {
                // Trimmed because the row codes may carry padding; the tier codes themselves are
                // trimmed in TiersOf.
                string code = warehouseCode.Trim();

                // An empty tier code never matches, so a line without a default warehouse puts no
                // rows in tier 1. Example: line warehouse "01", item warehouse "02": row " 02 "
                // gets 2, row "05" gets 3; if both codes are equal the line check wins and gives
                // 1.
                if (LineWarehouse.Length > 0 && code == LineWarehouse)
                    return LineWarehouseTier;

                if (ItemWarehouse.Length > 0 && code == ItemWarehouse)
                    return ItemWarehouseTier;

                return OtherWarehouseTier;
            }
        }

        #endregion

        #region members

        /// <summary>
        /// Read directly for reservations, items, warehouses and bins; tracked reservation changes
        /// are saved in ReleaseConsumedReservationsAsync, and its change tracker is cleared after
        /// follow-up failures.
        /// </summary>
        private readonly BeasDbContext beasContext;
        private readonly IWoReservationDemandsRepository demandsService;
        /// <summary>
        /// Supplies the stock rows of an item through GetForIssue, which every listing, proposal
        /// and plan check builds on.
        /// </summary>
        private readonly IWoReservationStocksRepository stocksService;
        /// <summary>
        /// Posts the goods issue and allocation transfer documents; a Posted of false there is a
        /// refusal, not an exception.
        /// </summary>
        private readonly IInventoryTransactionsRepository inventoryTransactionsService;
        private readonly ISystemSettingsRepository settingsService;
        /// <summary>
        /// Creates the reservations at the target warehouse after an allocation transfer.
        /// </summary>
        private readonly IWoReservationsRepository woReservationsService;
        private readonly Microsoft.Extensions.Logging.ILogger<WoMaterialIssuesService> logger;

        #endregion

        #region constructors

        /// <summary>
        /// Object constructor
        /// </summary>
        public WoMaterialIssuesService(BeasDbContext beasContext, IWoReservationDemandsRepository demandsService,
            IWoReservationStocksRepository stocksService, IInventoryTransactionsRepository inventoryTransactionsService,
            ISystemSettingsRepository settingsService, IWoReservationsRepository woReservationsService,
            Microsoft.Extensions.Logging.ILogger<WoMaterialIssuesService> logger)
        {
            this.beasContext = beasContext;
            this.demandsService = demandsService;
            this.stocksService = stocksService;
            this.inventoryTransactionsService = inventoryTransactionsService;
            this.settingsService = settingsService;
            this.woReservationsService = woReservationsService;
            this.logger = logger;
        }

        #endregion

        #region methods

        /// <summary>
        /// Returns all bill-of-material lines of a work order, optionally only those of one position.
        /// </summary>
        public IQueryable<WoReservationDemandDto> GetDemandLines(int workOrderId, int? positionId)
        {
            return demandsService.Get(workOrderId, positionId, null);
        }

        /// <summary>
        /// Returns all stock that could cover an issue line, with what another line already reserves.
        /// </summary>
        public async Task<List<WoMaterialIssueStockDto>> GetStockAsync(WoMaterialIssueStockRequestDto request)
        {
            // RequireDemandLineAsync throws when the line does not exist, so no stock is loaded
            // for an unknown line.
            WoMaterialIssueLedger.LineKey line = WoMaterialIssueLedger.LineKey.Of(request.Line);
            WoReservationDemandDto demand = await RequireDemandLineAsync(line);

            // A null item code is passed on as empty rather than null.
            string itemCode = demand.ItemCode ?? "";
            List<WoMaterialIssueStockSourceDto> rows = await stocksService.GetForIssue(itemCode, demand.Version).ToListAsync();
            // Only reservations of this item within this line's own work order are loaded, so the
            // ledger sees what other lines of the same order hold.
            List<WoMaterialIssueLedger.LineReservation> lineReservations = await LoadLineReservationsAsync(
                [itemCode], [line.WorkOrderId]);

            // The dialog's current plan goes into the ledger, so the figures include picks that
            // are not posted yet.
            WoMaterialIssueLedger ledger = new(rows, lineReservations, request.Plan);
            WarehouseTiers tiers = await LoadWarehouseTiersAsync(demand);

            // The excluded warehouse is dropped first; rows with nothing available and nothing
            // assigned to this line are hidden, but an exhausted row already picked for this line
            // stays visible. Rows sort by tier, warehouse code, default bin first (descending puts
            // true before false), batch number and bin code.
            return Offered(rows, request.ExcludedWarehouseCode)
                .Select(row => ToStockDto(row, line, ledger, tiers.Of(row.WarehouseCode)))
                .Where(row => row.Available > 0 || row.AssignedToLine > 0)
                .OrderBy(row => row.WarehouseTier)
                .ThenBy(row => row.WarehouseCode)
                .ThenByDescending(row => IsDefaultBin(row.BinCode, demand))
                .ThenBy(row => row.BatchNumber)
                .ThenBy(row => row.BinCode)
                .ToList();
        }

        /// <summary>
        /// Loads the line a request asks for, failing when it does not exist.
        /// </summary>
        private async Task<WoReservationDemandDto> RequireDemandLineAsync(WoMaterialIssueLedger.LineKey line)
        {
            // FirstOrDefaultAsync yields null on no match, which becomes an
            // EntityNotFoundException naming all three key parts.
            return await demandsService.Get(line.WorkOrderId, line.WorkOrderPositionId, line.BomLineId).FirstOrDefaultAsync()
                ?? throw new EntityNotFoundException("WORK_ORDER_BOM_LINE", line.WorkOrderId, line.WorkOrderPositionId, line.BomLineId);
        }

        /// <summary>
        /// Loads the existing stock reservations of the given items, of the given work orders.
        /// </summary>
        private async Task<List<WoMaterialIssueLedger.LineReservation>> LoadLineReservationsAsync(
            IReadOnlyCollection<string> itemCodes, IReadOnlyCollection<int> workOrderIds)
        {
            // Read without tracking because these rows only feed the ledger;
            // LoadReservationsToReleaseAsync loads tracked rows when they must be changed. A null
            // BaseDocEntry is compared as 0.
            var rows = await beasContext.Reservations.AsNoTracking()
                .Where(r => r.ReservationType == ReservationTypeStock && r.BaseType == WorkOrderBaseType
                    && r.ItemCode != null && itemCodes.Contains(r.ItemCode) && workOrderIds.Contains(r.BaseDocEntry ?? 0))
                .Select(r => new
                {
                    r.BaseDocEntry,
                    r.BaseLineNum,
                    r.BaseLineNum2,
                    r.ItemCode,
                    r.WarehouseCode,
                    r.SysNumber,
                    r.BinCode,
                    r.Rfid,
                    r.Quantity
                })
                .ToListAsync();

            return rows
                .Select(r => new WoMaterialIssueLedger.LineReservation(
                    new WoMaterialIssueLedger.LineKey(r.BaseDocEntry ?? 0, r.BaseLineNum ?? 0, r.BaseLineNum2 ?? 0),
                    WoMaterialIssueLedger.StockKey.Create(r.ItemCode, r.WarehouseCode, r.SysNumber ?? 0, r.BinCode, r.Rfid),
                    r.Quantity ?? 0))
                .ToList();
        }

        /// <summary>
        /// Loads the warehouses a line is worked from: its own and the item's.
        /// </summary>
        private async Task<WarehouseTiers> LoadWarehouseTiersAsync(WoReservationDemandDto demand)
        {
            // Null when the item is not found or has no default warehouse; TiersOf turns that into
            // an empty code.
            string itemWarehouse = await beasContext.Items.AsNoTracking()
                .Where(i => i.ItemCode == demand.ItemCode)
                .Select(i => i.DefaultWarehouse)
                .FirstOrDefaultAsync();

            return TiersOf(demand, itemWarehouse);
        }

        /// <summary>
        /// Builds the tiers from what the line and its item say.
        /// </summary>
        private static WarehouseTiers TiersOf(WoReservationDemandDto demand, string itemWarehouse)
        {
            // Null becomes empty and both codes are trimmed, which is what WarehouseTiers.Of
            // compares against.
            return new WarehouseTiers(
                (demand.DefaultWarehouseCode ?? "").Trim(),
                (itemWarehouse ?? "").Trim());
        }

        /// <summary>
        /// Returns the stock rows a line may be offered, leaving out an excluded warehouse.
        /// </summary>
        private static IEnumerable<WoMaterialIssueStockSourceDto> Offered(IEnumerable<WoMaterialIssueStockSourceDto> rows,
            string? excludedWarehouseCode)
        {
            // A null or blank excluded code leaves every row in.
            string excluded = (excludedWarehouseCode ?? "").Trim();

            return excluded.Length == 0
                ? rows
                : rows.Where(r => r.WarehouseCode.Trim() != excluded);
        }

        /// <summary>
        /// Checks whether a row's bin is the item's default bin.
        /// </summary>
        private static bool IsDefaultBin(string binCode, WoReservationDemandDto demand)
        {
            // A blank default bin makes every row non-default; otherwise both sides are trimmed
            // before comparing.
            return !string.IsNullOrWhiteSpace(demand.DefaultBinCode) && binCode.Trim() == demand.DefaultBinCode.Trim();
        }

        /// <summary>
        /// Checks whether the line's item carries serial numbers.
        /// </summary>
        private static bool IsSerialManaged(WoReservationDemandDto demand)
        {
            // Only an exact "Y" after trimming counts; null is read as empty.
            return (demand.ManageSerialNumbers ?? "").Trim() == YesFlag;
        }

        /// <summary>
        /// Checks whether the line's item carries batch or serial numbers.
        /// </summary>
        private static bool IsBatchOrSerialManaged(WoReservationDemandDto demand)
        {
            // True for batch managed items and for serial managed ones, so serial items take the
            // batch rules as well.
            return (demand.ManageBatchNumbers ?? "").Trim() == YesFlag || IsSerialManaged(demand);
        }

        /// <summary>
        /// Shapes a stock row with its line's figures and the other lines'.
        /// </summary>
        private static WoMaterialIssueStockDto ToStockDto(WoMaterialIssueStockSourceDto row,
            WoMaterialIssueLedger.LineKey line, WoMaterialIssueLedger ledger, int warehouseTier)
        {
            // Every ledger figure below is looked up for this one line and this one stock
            // position.
            WoMaterialIssueLedger.StockKey stock = WoMaterialIssueLedger.StockKey.Of(row);

            // Row fields are copied unchanged; the reserved, assigned and available figures come
            // from the ledger, and GetStockAsync filters and sorts on Available, AssignedToLine
            // and WarehouseTier.
            return new WoMaterialIssueStockDto
            {
                ItemCode = row.ItemCode,
                WarehouseCode = row.WarehouseCode,
                BinCode = row.BinCode,
                Rfid = row.Rfid,
                SysNumber = row.SysNumber,
                BatchNumber = row.BatchNumber,
                DistNumber = row.DistNumber,
                Version = row.Version,
                WarehouseName = row.WarehouseName,
                ItemDescription = row.ItemDescription,
                DrawingNumber = row.DrawingNumber,
                UnitOfMeasure = row.UnitOfMeasure,
                Info1 = row.Info1,
                Info2 = row.Info2,
                Info3 = row.Info3,
                Location = row.Location,
                ProductionDate = row.ProductionDate,
                DeliveryDate = row.DeliveryDate,
                ShelfLifeDate = row.ShelfLifeDate,
                Stock = row.Stock,
                Reserved = row.Reserved,
                ReservedForLine = ledger.ReservedFor(line, stock),
                ReservedForOrder = ledger.ReservedForOrder(line.WorkOrderId, stock),
                AssignedToLine = ledger.AssignedTo(line, stock),
                AssignedToOtherLines = ledger.AssignedToOthers(line, stock),
                Available = ledger.Available(line, stock),
                WarehouseTier = warehouseTier,
                BatchStatus = row.BatchStatus,
                BinLocked = row.BinLocked
            };
        }

        /// <summary>
        /// Returns the warehouses and bins the allocation dialog may send stock to.
        /// </summary>
        public async Task<WoAllocationTargetDto> GetAllocationTargetAsync(string warehouseCode)
        {
            // The warehouse is matched on its exact code; a missing one raises
            // EntityNotFoundException.
            var warehouse = await beasContext.Warehouses.AsNoTracking()
                .Where(w => w.WhsCode == warehouseCode)
                .Select(w => new { w.WhsCode, w.BinActivated, w.DefaultBinAbsEntry })
                .FirstOrDefaultAsync()
                ?? throw new EntityNotFoundException("WAREHOUSE", warehouseCode);

            // A warehouse counts as Beas binned when any Beas warehouse row for it has a bin type
            // that is neither null, "0" nor empty; this check decides before the BinActivated flag
            // is looked at.
            bool binned = await beasContext.BeasWarehouses.AsNoTracking()
                .AnyAsync(b => b.WhsCode == warehouse.WhsCode
                    && (b.BinType ?? NoBeasBinType) != NoBeasBinType
                    && (b.BinType ?? "") != "");

            if (binned)
            {
                // Keeps Beas bins that are not storage-locked and whose area is not locked either;
                // a null lock flag counts as unlocked. No default bin is reported in this branch.
                List<string> storedIn = await beasContext.BeasBinLocations.AsNoTracking()
                    .Where(b => b.WhsCode == warehouse.WhsCode && (b.StorageLocked ?? NotLockedFlag) == NotLockedFlag
                        && !beasContext.BeasWarehouseAreas.Any(a => a.WhsCode == b.WhsCode && a.AreaCode == b.AreaCode
                            && (a.StorageLocked ?? NotLockedFlag) != NotLockedFlag))
                    .OrderBy(b => b.BinCode)
                    .Select(b => b.BinCode)
                    .ToListAsync();

                return new WoAllocationTargetDto
                {
                    WarehouseCode = warehouse.WhsCode,
                    BinManaged = true,
                    BinCodes = storedIn.Select(c => c.Trim()).ToList()
                };
            }

            // Neither Beas bins nor activated standard bins: the target takes a warehouse only,
            // with no bin codes.
            if ((warehouse.BinActivated ?? "").Trim() != YesFlag)
            {
                return new WoAllocationTargetDto
                {
                    WarehouseCode = warehouse.WhsCode,
                    BinManaged = false
                };
            }

            // Standard bin locations, leaving out disabled ones; a null disabled flag counts as
            // "N".
            var bins = await beasContext.BinLocations.AsNoTracking()
                .Where(b => b.WhsCode == warehouse.WhsCode && (b.Disabled ?? "N") != YesFlag)
                .OrderBy(b => b.BinCode)
                .Select(b => new { b.AbsEntry, b.BinCode })
                .ToListAsync();

            // The default bin is the bin whose AbsEntry matches the warehouse's default entry, or
            // null when none does; bins with empty codes are dropped from the list.
            return new WoAllocationTargetDto
            {
                WarehouseCode = warehouse.WhsCode,
                BinManaged = true,
                DefaultBinCode = bins.FirstOrDefault(b => b.AbsEntry == warehouse.DefaultBinAbsEntry)?.BinCode,
                BinCodes = bins.Select(b => b.BinCode ?? "").Where(c => c.Length > 0).ToList()
            };
        }

        /// <summary>
        /// Moves the prepared stock of the work orders a plan is for, one transfer a work order.
        /// </summary>
        public async Task<WoMaterialIssuePostResultDto> AllocateAsync(WoMaterialIssueAllocationRequestDto request,
            string currentUser, CancellationToken ct = default)
        {
            // A null plan is treated as empty, which CheckPlanAsync refuses.
            List<WoMaterialIssuePlanLineDto> plan = request.Plan ?? [];
            // The ledger comes back as null when there is a refusal, so it may only be used past
            // this check.
            var (refusal, ledger) = await CheckPlanAsync(plan);

            if (refusal != null)
                return Refused(refusal);

            WoMaterialIssuePostResultDto result = new();

            // One transfer per work order in ascending id order; a stop part-way leaves the
            // earlier work orders transferred.
            foreach (var order in plan.GroupBy(p => p.WorkOrderId).OrderBy(g => g.Key))
            {
                List<WoMaterialIssuePlanLineDto> lines = order.ToList();
                WorkOrderAllocationTransferRequestDto transfer = ToTransfer(order.Key, lines, request);

                InventoryTransactionResultDto posted;
                try
                {
                    // An exception on the first document is rethrown, because the filter needs at
                    // least one posted document; later ones become a result that keeps the posted
                    // documents. Cancellation always propagates.
                    posted = await inventoryTransactionsService.CreateWorkOrderAllocationTransferAsync(transfer, ct);
                }
                catch (Exception exception) when (result.Documents.Count > 0 && exception is not OperationCanceledException)
                {
                    return StoppedByError(result, exception, order.Key, null);
                }

                // A refusal ends the run at once; work orders after this one are not attempted and
                // earlier ones stay posted.
                if (!posted.Posted)
                {
                    result.Refusal = posted;
                    result.RefusedWorkOrderId = order.Key;
                    // The list follows transfer.Lines order, so the refusal's 1-based line number
                    // points at the right BOM line.
                    NameRefusedLine(result, posted, transfer.Lines.Select(l => (l.BomLineId, l.ItemCode)).ToList());

                    return result;
                }

                // A transfer can span positions, so the smallest position id among its lines is
                // reported.
                result.Documents.Add(new WoMaterialIssueDocumentResultDto
                {
                    WorkOrderId = order.Key,
                    WorkOrderPositionId = lines.Min(l => l.WorkOrderPositionId),
                    Result = posted
                });

                try
                {
                    // When releasing the source reservations fails, the error is recorded and
                    // reserving at the target is skipped for this work order, but the loop
                    // continues with the next one.
                    await ReleaseConsumedReservationsAsync(lines, ledger, currentUser);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    ReservationFollowUpFailed(result.ReservationReleaseErrors, exception, order.Key, null);
                    continue;
                }

                // Target reservation failures come back as text, one per line, and never stop the
                // run.
                result.ReservationErrors.AddRange(await ReserveAtTargetAsync(lines, request, currentUser));
            }

            return result;
        }

        /// <summary>
        /// Shapes one work order's lines as the document the allocation moves.
        /// </summary>
        private static WorkOrderAllocationTransferRequestDto ToTransfer(int workOrderId,
            IReadOnlyList<WoMaterialIssuePlanLineDto> lines, WoMaterialIssueAllocationRequestDto request)
        {
            // Blank comments, bins, RFIDs and batch numbers become null. The batch number is taken
            // from DistNumber. Lines are ordered by position, then BOM line, which NameRefusedLine
            // relies on.
            return new WorkOrderAllocationTransferRequestDto
            {
                WorkOrderId = workOrderId,
                TargetWarehouseCode = request.TargetWarehouseCode,
                TargetBinCode = request.TargetBinCode,
                DocumentDate = request.DocumentDate,
                Comments = string.IsNullOrWhiteSpace(request.Comments) ? null : request.Comments.Trim(),
                Lines = lines
                    .OrderBy(l => l.WorkOrderPositionId)
                    .ThenBy(l => l.BomLineId)
                    .Select(l => new WorkOrderAllocationTransferLineDto
                    {
                        WorkOrderPositionId = l.WorkOrderPositionId,
                        BomLineId = l.BomLineId,
                        ItemCode = l.ItemCode,
                        Version = l.Version,
                        WarehouseCode = l.WarehouseCode,
                        BinCode = string.IsNullOrWhiteSpace(l.BinCode) ? null : l.BinCode.Trim(),
                        Rfid = string.IsNullOrWhiteSpace(l.Rfid) ? null : l.Rfid.Trim(),
                        BatchNumber = string.IsNullOrWhiteSpace(l.DistNumber) ? null : l.DistNumber.Trim(),
                        Quantity = l.Quantity
                    })
                    .ToList()
            };
        }

        /// <summary>
        /// Holds the moved lines under their work orders once more, where they now lie.
        /// </summary>
        private async Task<List<string>> ReserveAtTargetAsync(IReadOnlyList<WoMaterialIssuePlanLineDto> lines,
            WoMaterialIssueAllocationRequestDto request, string currentUser)
        {
            // Errors are collected instead of thrown, because the stock has already been moved
            // when this runs.
            List<string> errors = [];
            // Starts empty; after each successful reservation it holds the returned DocEntry,
            // which the next request carries.
            int? docEntry = null;

            foreach (WoMaterialIssuePlanLineDto line in lines)
            {
                try
                {
                    // The reservation takes the target warehouse and bin from the request with an
                    // empty RFID; the source bin and RFID are not carried over.
                    ReservationDto reservation = await woReservationsService.CreateAsync(new WoReservationRequestDto
                    {
                        WorkOrderId = line.WorkOrderId,
                        WorkOrderPositionId = line.WorkOrderPositionId,
                        BomLineId = line.BomLineId,
                        ItemCode = line.ItemCode,
                        WarehouseCode = request.TargetWarehouseCode.Trim(),
                        BinCode = (request.TargetBinCode ?? "").Trim(),
                        Rfid = "",
                        SysNumber = line.SysNumber,
                        DistNumber = line.DistNumber,
                        Version = line.Version,
                        Quantity = line.Quantity,
                        DocEntry = docEntry
                    }, currentUser);

                    docEntry = reservation.DocEntry;
                }
                catch (Exception exception) when (exception is global::System.ComponentModel.DataAnnotations.ValidationException
                    || (exception is InvalidOperationException && exception.InnerException == null))
                {
                    // Validation errors and InvalidOperationExceptions without an inner exception
                    // are logged as warnings with their message only, and the context is left as
                    // it is.
                    logger.LogWarning("Allocated {Quantity} of {ItemCode} for work order {WorkOrderId}/{PositionId}/{BomLineId}, but could not reserve it at {Warehouse}: {Reason}",
                        line.Quantity, line.ItemCode, line.WorkOrderId, line.WorkOrderPositionId, line.BomLineId,
                        request.TargetWarehouseCode, exception.Message);

                    errors.Add(TargetReservationError(line, exception));
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    // Any other failure is logged with its stack trace.
                    logger.LogError(exception, "Allocated {Quantity} of {ItemCode} for work order {WorkOrderId}/{PositionId}/{BomLineId}, but its reservation at {Warehouse} failed",
                        line.Quantity, line.ItemCode, line.WorkOrderId, line.WorkOrderPositionId, line.BomLineId,
                        request.TargetWarehouseCode);

                    // Detaches whatever the failed call left tracked, so a later save for another
                    // line does not try to write it again.
                    beasContext.ChangeTracker.Clear();
                    errors.Add(TargetReservationError(line, exception));
                }
            }

            return errors;
        }

        /// <summary>
        /// Names a line a stock reservation at the target could not be created for.
        /// </summary>
        private static string TargetReservationError(WoMaterialIssuePlanLineDto line, Exception error)
        {
            // Produces "workOrder/position/bomLine item: message", e.g. "12/1/30 A100: no stock".
            return $"{line.WorkOrderId}/{line.WorkOrderPositionId}/{line.BomLineId} {line.ItemCode}: {error.Message}";
        }

        /// <summary>
        /// Proposes sources for the unfilled part of the lines a dialog asks for, over its own plan's picks.
        /// </summary>
        public async Task<WoMaterialIssueAutoAssignResultDto> AutoAssignAsync(WoMaterialIssueAutoAssignRequestDto request)
        {
            // Only the requested lines that exist come back, ordered by work order, position and
            // BOM line; unknown keys are dropped silently.
            IReadOnlyList<WoReservationDemandDto> demands = await LoadRequestedLinesAsync(request.Lines);

            string batchNumberFill = await LoadBatchNumberFillAsync();
            // Stock is loaded once per distinct item code, and lines without an item code are
            // skipped, so lines sharing an item share one stock list.
            Dictionary<string, List<WoMaterialIssueStockSourceDto>> stockByItem = [];

            foreach (WoReservationDemandDto demand in demands
                .Where(d => !string.IsNullOrEmpty(d.ItemCode)).DistinctBy(d => d.ItemCode))
            {
                stockByItem[demand.ItemCode!] = await stocksService.GetForIssue(demand.ItemCode!, demand.Version).ToListAsync();
            }

            // One query fetches the default warehouse of every item whose stock was loaded.
            var itemWarehouses = await beasContext.Items.AsNoTracking()
                .Where(i => stockByItem.Keys.Contains(i.ItemCode))
                .ToDictionaryAsync(i => i.ItemCode, i => i.DefaultWarehouse);

            // Work orders of both the requested lines and the existing plan are included, so
            // reservations behind the plan's picks are in the ledger too.
            List<int> workOrderIds = demands.Select(d => d.WorkOrderId).Concat(request.Plan.Select(p => p.WorkOrderId)).Distinct().ToList();
            List<WoMaterialIssueLedger.LineReservation> lineReservations = await LoadLineReservationsAsync([.. stockByItem.Keys], workOrderIds);

            // The ledger starts from the dialog's plan; picks below are given to this same ledger,
            // and its Plan is what gets returned.
            WoMaterialIssueLedger ledger = new(
                stockByItem.Values.SelectMany(rows => rows), lineReservations, request.Plan);
            List<WoMaterialIssueAutoAssignLineResultDto> lines = [];
            // Counts individual picks across all lines, not lines.
            int pickCount = 0;

            foreach (WoReservationDemandDto demand in demands)
            {
                var line = new WoMaterialIssueLedger.LineKey(demand.WorkOrderId, demand.WorkOrderPositionId, demand.BomLineId);
                // Example: requirement 10 with 4 already assigned in the plan leaves 6 open.
                decimal required = demand.Requirement - ledger.AssignedTo(line);

                // Nothing open: the line is reported with zero assigned, and LineResult clamps a
                // negative requirement to 0.
                if (required <= 0)
                {
                    lines.Add(LineResult(demand, required, 0, WoMaterialIssueAutoAssignOutcome.NothingOpen));
                    continue;
                }

                // Without a batch number fill setting, a batch or serial managed item is left to the user.
                if (batchNumberFill == NoBatchNumberFill && IsBatchOrSerialManaged(demand))
                {
                    lines.Add(LineResult(demand, required, 0, WoMaterialIssueAutoAssignOutcome.SkippedBatchNumbersNotAssigned));
                    continue;
                }

                // A missing item in the dictionary gives an empty item warehouse, so only the
                // line's own warehouse can rank above tier 3.
                WarehouseTiers tiers = TiersOf(demand, itemWarehouses.GetValueOrDefault(demand.ItemCode ?? ""));

                // Candidates are the item's rows minus the excluded warehouse, filtered by
                // Eligible and sorted by Order; an item without loaded stock gets an empty list
                // and ends NotCovered.
                var candidates = Order(
                    Eligible(Offered(stockByItem.GetValueOrDefault(demand.ItemCode ?? "") ?? [], request.ExcludedWarehouseCode), demand),
                    demand, tiers, batchNumberFill);

                decimal assigned = 0;

                // The line's own reservations are spent first, then the free stock.
                foreach (bool ownReservationsOnly in (IReadOnlyList<bool>)[true, false])
                {
                    // Both passes walk the same ordered candidates. Example: 6 open and 2 left of
                    // the line's own reservation in bin A: the first pass takes 2 there, the
                    // second takes the other 4 from the first candidates with stock available.
                    foreach (WoMaterialIssueStockSourceDto candidate in candidates)
                    {
                        var stock = WoMaterialIssueLedger.StockKey.Of(candidate);

                        // The first pass offers only what is left of this line's own reservation
                        // on the position; the second offers what the ledger calls available.
                        decimal offered = ownReservationsOnly
                            ? ledger.OwnReservationLeft(line, stock)
                            : ledger.Available(line, stock);

                        // Once assigned reaches required, Take returns 0 for every remaining
                        // candidate, so they are skipped.
                        decimal pick = Take(offered, required - assigned, demand);

                        // Zero or negative offers, and serial rows with less than one unit, are
                        // passed over.
                        if (pick <= 0) continue;

                        // The pick carries the row's version for batch or serial items and the
                        // line's version otherwise.
                        ledger.Assign(line, candidate, pick, PlanVersion(candidate, demand));
                        assigned += pick;
                        pickCount++;
                    }
                }

                // Required here is always positive, so the outcome is Assigned, PartiallyAssigned
                // or NotCovered.
                lines.Add(LineResult(demand, required, assigned, Covered(required, assigned)));
            }

            return new WoMaterialIssueAutoAssignResultDto
            {
                Plan = ledger.Plan.ToList(),
                Lines = lines,
                AssignmentCount = pickCount
            };
        }

        /// <summary>
        /// Loads the bill-of-materials lines a request's keys name.
        /// </summary>
        private async Task<IReadOnlyList<WoReservationDemandDto>> LoadRequestedLinesAsync(IReadOnlyList<WoMaterialIssueLineKeyDto> keys)
        {
            // Duplicate keys in the request collapse to one.
            HashSet<WoMaterialIssueLedger.LineKey> requested = keys.Select(WoMaterialIssueLedger.LineKey.Of).ToHashSet();

            List<WoReservationDemandDto> lines = [];
            // All lines of each named work order are fetched once, then filtered to the requested
            // keys in memory.
            foreach (int workOrderId in requested.Select(k => k.WorkOrderId).Distinct())
                lines.AddRange(await demandsService.Get(workOrderId, null, null).ToListAsync());

            return lines
                .Where(l => requested.Contains(new WoMaterialIssueLedger.LineKey(l.WorkOrderId, l.WorkOrderPositionId, l.BomLineId)))
                .OrderBy(l => l.WorkOrderId).ThenBy(l => l.WorkOrderPositionId).ThenBy(l => l.BomLineId)
                .ToList();
        }

        /// <summary>
        /// Reads how batch numbers are filled in, lower-cased; without the setting none are.
        /// </summary>
        private async Task<string> LoadBatchNumberFillAsync()
        {
            // A missing setting gives "n"; a present setting with a null value gives "", which
            // Order treats like any unknown value.
            IReadOnlyDictionary<string, string> values = await settingsService.GetMapAsync([BatchNumberFillVariable]);
            return values.ContainsKey(BatchNumberFillVariable)
                ? (values.String(BatchNumberFillVariable) ?? "").Trim().ToLowerInvariant()
                : NoBatchNumberFill;
        }

        /// <summary>
        /// Keeps the stock rows a line may be settled from.
        /// </summary>
        private static IEnumerable<WoMaterialIssueStockSourceDto> Eligible(IEnumerable<WoMaterialIssueStockSourceDto> rows,
            WoReservationDemandDto demand)
        {
            // Keeps rows with a released batch status and an unlocked bin. For batch or serial
            // items with a version on the line, the row's version must match exactly; other lines
            // accept any version.
            return rows.Where(r =>
                (r.BatchStatus ?? ReleasedBatchStatus).Trim() == ReleasedBatchStatus && !r.BinLocked
                && (!IsBatchOrSerialManaged(demand) || string.IsNullOrEmpty(demand.Version) || (r.Version ?? "") == demand.Version));
        }

        /// <summary>
        /// Orders candidates by warehouse tier, default bin, then as the batch number fill setting says.
        /// </summary>
        private static IReadOnlyList<WoMaterialIssueStockSourceDto> Order(IEnumerable<WoMaterialIssueStockSourceDto> rows,
            WoReservationDemandDto demand, WarehouseTiers tiers, string batchNumberFill)
        {
            // Tier ascending, then default bin first, as in GetStockAsync.
            IOrderedEnumerable<WoMaterialIssueStockSourceDto> ordered = rows
                .OrderBy(r => tiers.Of(r.WarehouseCode))
                .ThenByDescending(r => IsDefaultBin(r.BinCode, demand));

            // The setting picks the last sort key. "n" adds none, and any other value not listed,
            // including empty, sorts by DistNumber. Example: "expdate" puts the earliest
            // shelf-life date first among rows of the same tier and default-bin status.
            return batchNumberFill switch
            {
                "prddate" or "mnfdate" => ordered.ThenBy(r => r.ProductionDate).ToList(),
                "indate" => ordered.ThenBy(r => r.DeliveryDate).ToList(),
                "expdate" => ordered.ThenBy(r => r.ShelfLifeDate).ToList(),
                "mnfserial" => ordered.ThenBy(r => r.Info1).ToList(),
                "lotnumber" => ordered.ThenBy(r => r.Info2).ToList(),
                "location" => ordered.ThenBy(r => r.Location).ToList(),
                NoBatchNumberFill => ordered.ToList(),
                _ => ordered.ThenBy(r => r.DistNumber).ToList()
            };
        }

        /// <summary>
        /// Reads how much one pick may take of one stock row.
        /// </summary>
        private static decimal Take(decimal offered, decimal remaining, WoReservationDemandDto demand)
        {
            // Serial stock gives one unit or none. Example: offered 3 and remaining 2 gives 1;
            // offered 0.5 gives 0. So each serial row yields at most one unit per pass.
            if (IsSerialManaged(demand))
                return offered >= SerialQuantity && remaining >= SerialQuantity ? SerialQuantity : 0;

            // Example: offered 4 and remaining 6 gives 4; a negative offer stays negative and is
            // skipped by the caller.
            return Math.Min(offered, remaining);
        }

        /// <summary>
        /// The version a pick is planned with: the row's for batch or serial items, otherwise the line's.
        /// </summary>
        private static string? PlanVersion(WoMaterialIssueStockSourceDto row, WoReservationDemandDto demand)
        {
            // Batch and serial picks keep the exact version of the stock they come from.
            return IsBatchOrSerialManaged(demand) ? row.Version : demand.Version;
        }

        /// <summary>
        /// Rates how far a line's open quantity was covered.
        /// </summary>
        private static WoMaterialIssueAutoAssignOutcome Covered(decimal required, decimal assigned)
        {
            // Example: required 6 and assigned 6 gives Assigned, 4 gives PartiallyAssigned, and 0
            // gives NotCovered.
            if (assigned >= required) return WoMaterialIssueAutoAssignOutcome.Assigned;
            return assigned <= 0 ? WoMaterialIssueAutoAssignOutcome.NotCovered : WoMaterialIssueAutoAssignOutcome.PartiallyAssigned;
        }

        /// <summary>
        /// Builds one row of the method's report.
        /// </summary>
        private static WoMaterialIssueAutoAssignLineResultDto LineResult(WoReservationDemandDto demand,
            decimal required, decimal assigned, WoMaterialIssueAutoAssignOutcome outcome)
        {
            // Required and Shortage never go below 0. Example: required 6 and assigned 4 gives a
            // shortage of 2. ReasonKey is null for Assigned.
            return new WoMaterialIssueAutoAssignLineResultDto
            {
                WorkOrderId = demand.WorkOrderId,
                WorkOrderPositionId = demand.WorkOrderPositionId,
                BomLineId = demand.BomLineId,
                ItemCode = demand.ItemCode,
                Required = Math.Max(0, required),
                Assigned = assigned,
                Shortage = Math.Max(0, required - assigned),
                Outcome = outcome,
                ReasonKey = ReasonKeys.GetValueOrDefault(outcome)
            };
        }

        /// <summary>
        /// Issues the planned material, one goods issue a work order position.
        /// </summary>
        public async Task<WoMaterialIssuePostResultDto> PostAsync(WoMaterialIssuePostRequestDto request,
            string currentUser, CancellationToken ct = default)
        {
            // Same checks as AllocateAsync; a refusal means nothing is posted.
            List<WoMaterialIssuePlanLineDto> plan = request.Plan ?? [];
            var (refusal, ledger) = await CheckPlanAsync(plan);

            if (refusal != null)
                return Refused(refusal);

            WoMaterialIssuePostResultDto result = new();

            // One goods issue per work order position, by ascending work order and then position.
            foreach (var position in plan.GroupBy(p => (p.WorkOrderId, p.WorkOrderPositionId))
                .OrderBy(g => g.Key.WorkOrderId).ThenBy(g => g.Key.WorkOrderPositionId))
            {
                int workOrderId = position.Key.WorkOrderId;
                int positionId = position.Key.WorkOrderPositionId;
                WorkOrderMaterialGoodsIssueRequestDto document = ToDocument(workOrderId, positionId, position.ToList(), request);

                InventoryTransactionResultDto posted;
                try
                {
                    // As in AllocateAsync, only exceptions after a posted document are turned into
                    // a result; earlier ones propagate.
                    posted = await inventoryTransactionsService.CreateWorkOrderMaterialGoodsIssueAsync(document, ct);
                }
                catch (Exception exception) when (result.Documents.Count > 0 && exception is not OperationCanceledException)
                {
                    return StoppedByError(result, exception, workOrderId, positionId);
                }

                if (!posted.Posted)
                {
                    result.Refusal = posted;
                    result.RefusedWorkOrderId = workOrderId;
                    result.RefusedWorkOrderPositionId = positionId;
                    // document.Lines is ordered by BOM line id, matching the line numbers the
                    // refusal reports.
                    NameRefusedLine(result, posted, document.Lines.Select(l => (l.BomLineId, l.ItemCode)).ToList());

                    return result;
                }

                result.Documents.Add(new WoMaterialIssueDocumentResultDto
                {
                    WorkOrderId = workOrderId,
                    WorkOrderPositionId = positionId,
                    Result = posted
                });

                // Logs each posted goods issue with its document entry and line count.
                logger.LogInformation("Material of work order {WorkOrderId}/{PositionId} issued as goods issue {DocumentEntry} ({LineCount} line(s))",
                    workOrderId, positionId, posted.DocumentEntry, posted.LineCount);

                try
                {
                    // The failure is recorded in ReservationErrors and the loop goes on to the
                    // next position; the goods issue stays posted.
                    await ReleaseConsumedReservationsAsync(position.ToList(), ledger, currentUser);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    ReservationFollowUpFailed(result.ReservationErrors, exception, workOrderId, positionId);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the whole plan before anything is posted: it must have lines, positive quantities,
        /// and no stock position may be drawn beyond what is there now.
        /// </summary>
        private async Task<(InventoryTransactionResultDto? Refusal, WoMaterialIssueLedger Ledger)> CheckPlanAsync(
            IReadOnlyList<WoMaterialIssuePlanLineDto> plan)
        {
            // An empty plan is refused with an empty detail; the null ledger is never used by
            // callers on refusal.
            if (plan.Count == 0)
                return (Refuse("INVENTORY_TRANSACTIONS.REFUSED_NO_LINES", ""), null!);

            // The first line with zero or negative quantity is refused, its value shown with up to
            // six decimals, e.g. -1.5 as "-1.5".
            WoMaterialIssuePlanLineDto? nonPositive = plan.FirstOrDefault(p => p.Quantity <= 0);
            if (nonPositive != null)
                return (Refuse("INVENTORY_TRANSACTIONS.REFUSED_QUANTITY", nonPositive.Quantity.ToString("0.######")), null!);

            // The ledger is rebuilt from current stock and reservations, so changes made since the
            // dialog loaded show as an overdrawn position.
            WoMaterialIssueLedger ledger = await LoadPlanLedgerAsync(plan);
            var overdrawn = ledger.FirstOverdrawn();
            if (overdrawn != null)
            {
                // The overdrawn position is described for the dialog, and its figure is passed on
                // in Available.
                InventoryTransactionResultDto refused = Refuse("WO_MATERIAL_ISSUE.REFUSED_STOCK_CHANGED", Describe(overdrawn.Value.Item1));
                refused.Available = overdrawn.Value.Item2;
                return (refused, null!);
            }

            return (null, ledger);
        }

        /// <summary>
        /// Loads the stock of every pick and the reservations of every work order the plan touches.
        /// </summary>
        private async Task<WoMaterialIssueLedger> LoadPlanLedgerAsync(IReadOnlyList<WoMaterialIssuePlanLineDto> plan)
        {
            // Each item's stock is loaded across all versions, since plan lines of one item may
            // carry different versions.
            List<string> itemCodes = plan.Select(p => p.ItemCode).Distinct().ToList();
            List<WoMaterialIssueStockSourceDto> stock = [];

            foreach (string itemCode in itemCodes)
                stock.AddRange(await stocksService.GetForIssue(itemCode, null).ToListAsync());

            // Reservations are loaded for every work order in the plan, giving the ledger the same
            // basis that AutoAssignAsync uses.
            var reservations = await LoadLineReservationsAsync(itemCodes, plan.Select(p => p.WorkOrderId).Distinct().ToList());

            return new WoMaterialIssueLedger(stock, reservations, plan);
        }

        /// <summary>
        /// Shapes one work order position's lines as the document the service takes.
        /// </summary>
        private static WorkOrderMaterialGoodsIssueRequestDto ToDocument(int workOrderId, int workOrderPositionId,
            IReadOnlyList<WoMaterialIssuePlanLineDto> lines, WoMaterialIssuePostRequestDto request)
        {
            // Blank comments, bins, RFIDs and batch numbers become null; lines are ordered by BOM
            // line id.
            return new WorkOrderMaterialGoodsIssueRequestDto
            {
                WorkOrderId = workOrderId,
                WorkOrderPositionId = workOrderPositionId,
                DocumentDate = request.DocumentDate,
                Comments = string.IsNullOrWhiteSpace(request.Comments) ? null : request.Comments.Trim(),
                Lines = lines
                    .OrderBy(l => l.BomLineId)
                    .Select(l => new WorkOrderMaterialGoodsIssueLineDto
                    {
                        BomLineId = l.BomLineId,
                        ItemCode = l.ItemCode,
                        Version = l.Version,
                        WarehouseCode = l.WarehouseCode,
                        BinCode = string.IsNullOrWhiteSpace(l.BinCode) ? null : l.BinCode.Trim(),
                        Rfid = string.IsNullOrWhiteSpace(l.Rfid) ? null : l.Rfid.Trim(),
                        BatchNumber = string.IsNullOrWhiteSpace(l.DistNumber) ? null : l.DistNumber.Trim(),
                        Quantity = l.Quantity
                    })
                    .ToList()
            };
        }

        /// <summary>
        /// Draws down the stock reservations that posted lines consumed. For each line and stock
        /// position it releases the smaller of the posted quantity and what the ledger says was
        /// reserved there, oldest reservation first, and saves once at the end only when something
        /// changed.
        /// </summary>
        private async Task ReleaseConsumedReservationsAsync(IReadOnlyList<WoMaterialIssuePlanLineDto> lines,
            WoMaterialIssueLedger ledger, string currentUser)
        {
            // One timestamp for the whole posting.
            DateTime now = DateTime.Now;
            bool changed = false;

            foreach (var group in lines.GroupBy(l => (WoMaterialIssueLedger.LineKey.Of(l), WoMaterialIssueLedger.StockKey.Of(l))))
            {
                // Example: 5 posted against 3 reserved gives 3 to release; 2 posted against 3
                // reserved gives 2, leaving 1 reserved.
                decimal toRelease = Math.Min(group.Sum(l => l.Quantity), ledger.ReservedFor(group.Key.Item1, group.Key.Item2));

                if (toRelease <= 0)
                    continue;

                // Continuing the example: reservations of 2 and 1 both drop to 0 and are removed;
                // with 2 to release and a single reservation of 3, that reservation keeps 1 and is
                // stamped.
                foreach (ReservationDB reservation in await LoadReservationsToReleaseAsync(group.Key.Item1, group.Key.Item2))
                {
                    decimal releasable = reservation.Quantity ?? 0;
                    decimal release = Math.Min(toRelease, releasable);
                    reservation.Quantity = releasable - release;

                    // An emptied reservation is deleted rather than kept at zero.
                    if ((reservation.Quantity ?? 0) <= 0)
                        beasContext.Reservations.Remove(reservation);
                    else
                    {
                        reservation.ModifiedTimestamp = now;
                        reservation.ModifiedUser = currentUser;
                    }

                    changed = true;
                    toRelease -= release;

                    // Stops once the needed quantity is released, leaving newer reservations
                    // untouched.
                    if (toRelease <= 0)
                        break;
                }
            }

            // A single save writes every change for the whole posting.
            if (changed)
                await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Loads the stock reservations an issued line may draw down, oldest first.
        /// </summary>
        private async Task<List<ReservationDB>> LoadReservationsToReleaseAsync(WoMaterialIssueLedger.LineKey line, WoMaterialIssueLedger.StockKey stock)
        {
            // Loaded with tracking, because the caller changes or removes these rows and saves
            // them. Rows are ordered by document entry and line, oldest first.
            var rows = await beasContext.Reservations
                .Where(r => r.ReservationType == ReservationTypeStock && r.BaseType == WorkOrderBaseType
                    && r.BaseDocEntry == line.WorkOrderId && r.BaseLineNum == line.WorkOrderPositionId && r.BaseLineNum2 == line.BomLineId
                    && r.ItemCode == stock.ItemCode && r.WarehouseCode == stock.WarehouseCode && (r.SysNumber ?? 0) == stock.SysNumber)
                .OrderBy(r => r.DocEntry).ThenBy(r => r.LineNumber)
                .ToListAsync();

            // Bin and RFID are compared in memory after trimming the stored values, with null read
            // as empty.
            return rows
                .Where(r => (r.BinCode ?? "").Trim() == stock.BinCode && (r.Rfid ?? "").Trim() == stock.Rfid)
                .ToList();
        }

        /// <summary>
        /// Names a stock position the way a dialog shows it.
        /// </summary>
        private static string Describe(WoMaterialIssueLedger.StockKey key)
        {
            // Empty parts are left out. Example: item "A100", warehouse "01" and no bin gives
            // "A100 / 01".
            string[] parts = [key.ItemCode, key.WarehouseCode, key.BinCode];
            return string.Join(" / ", parts.Where(p => p.Length > 0));
        }

        /// <summary>
        /// Names the material line a document refused on, so the dialog shows which one it was.
        /// </summary>
        private static void NameRefusedLine(WoMaterialIssuePostResultDto result,
            InventoryTransactionResultDto refusal, IReadOnlyList<(int BomLineId, string ItemCode)> documentLines)
        {
            // The refusal's line number is 1-based; a null or out-of-range number leaves the
            // refused line fields unset.
            if (refusal.LineNumber is { } index && index >= 1 && index <= documentLines.Count)
            {
                result.RefusedBomLineId = documentLines[index - 1].BomLineId;
                result.RefusedItemCode = documentLines[index - 1].ItemCode;
            }
        }

        /// <summary>
        /// Names the failure a posting stopped on, keeping the documents already posted.
        /// </summary>
        private WoMaterialIssuePostResultDto StoppedByError(WoMaterialIssuePostResultDto result,
            Exception error, int workOrderId, int? workOrderPositionId)
        {
            // The posted documents stay in the result; the exception's message fills both Error
            // and the refusal detail.
            logger.LogError(error, "Posting stopped at work order {WorkOrderId}/{PositionId} after {DocumentCount} document(s) were posted",
                workOrderId, workOrderPositionId, result.Documents.Count);

            result.Error = error.Message;
            result.Refusal = new InventoryTransactionResultDto { Posted = false, ReasonDetail = error.Message };
            result.RefusedWorkOrderId = workOrderId;
            result.RefusedWorkOrderPositionId = workOrderPositionId;

            return result;
        }

        /// <summary>
        /// Reports a reservation follow-up that failed after its document had been posted.
        /// </summary>
        private void ReservationFollowUpFailed(List<string> errors, Exception error,
            int workOrderId, int? workOrderPositionId)
        {
            logger.LogError(error, "Work order {WorkOrderId}/{PositionId} was posted, but its reservations could not be updated",
                workOrderId, workOrderPositionId);

            // Detaches any half-applied reservation changes, so a later save in the same run does
            // not write them.
            beasContext.ChangeTracker.Clear();
            // Produces "workOrder/position: message" when a position is given, as in PostAsync,
            // and "workOrder: message" otherwise.
            errors.Add(workOrderPositionId is { } positionId ? $"{workOrderId}/{positionId}: {error.Message}" : $"{workOrderId}: {error.Message}");
        }

        /// <summary>
        /// Shapes a refusal the dialog can show.
        /// </summary>
        private static WoMaterialIssuePostResultDto Refused(InventoryTransactionResultDto refusal)
        {
            // Returns a result with no documents, as used before anything is posted.
            return new WoMaterialIssuePostResultDto { Refusal = refusal };
        }

        /// <summary>
        /// Shapes a refusal raised before anything is posted.
        /// </summary>
        private static InventoryTransactionResultDto Refuse(string reasonKey, string detail)
        {
            // Posted is false, and the dialog resolves the text from the reason key together with
            // the detail.
            return new InventoryTransactionResultDto { Posted = false, ReasonKey = reasonKey, ReasonDetail = detail };
        }

        #endregion
    }
}
