/*
 * Creates, merges and deletes stock reservations tied to work order demand lines, and reserves the
 * open requirement of many demand lines in one run. CreateAsync checks the module switch, the
 * item, the warehouse and the demand line. It then resolves the batch or serial carrier and checks
 * the stock view for availability. Finally it either adds the quantity to a matching reservation
 * or inserts a new row inside a serializable transaction that retries on key collisions.
 * PreAssignAsync loads settings, demand lines, issue methods and staging warehouses once, ranks
 * candidate stock for each open line and calls CreateAsync per candidate. An in-memory StockLedger
 * carries what the run has already taken from one line to the next, and every row of a run shares
 * one DocEntry.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Reservation.WoReservation;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Models.Views.WoReservationDemand;
using BeasBusiness.Models.Views.WoReservationStock;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using System.Data;

namespace BeasBusiness.Services.Implementations.Entities.WoReservations
{
    /// <summary>
    /// Every write goes through the injected BeasDbContext. Written rows are handed back through
    /// the reservations repository's GetByKeyAsync rather than mapped here.
    /// </summary>
    public class WoReservationsService : IWoReservationsRepository
    {
        /// <summary>
        /// Base and link type of work order reservations. Delete, merge and demand-line deletion
        /// compare it after Trim, but StockReservedForLineAsync compares it as stored.
        /// </summary>
        private const string WorkOrderBaseType = "wo";
        /// <summary>
        /// Reservation type written on every inserted row. Delete, merge and the reserved-quantity
        /// sum require it.
        /// </summary>
        private const string ReservationTypeStock = "S";
        /// <summary>
        /// Written into InvLockLevel of every inserted row.
        /// </summary>
        private const string DetailLockLevel = "D";
        private const string BeasCreator = "BEAS";
        /// <summary>
        /// Value of the ManageBatchNumbers and ManageSerialNumbers flags, on items and on demand
        /// lines, that marks the item as managed that way.
        /// </summary>
        private const string YesFlag = "Y";
        /// <summary>
        /// The module counts as off only when this setting, trimmed and upper-cased, equals
        /// DisabledFlag. A missing setting leaves reservations enabled.
        /// </summary>
        private const string ReservationDisabledVariable = "reservation_disable";
        private const string DisabledFlag = "J";
        /// <summary>
        /// New rows expire this many days after creation; a row created now gets Lifetime = now +
        /// 900 days.
        /// </summary>
        private const int LifetimeDays = 900;
        /// <summary>
        /// The retry filter is attempt &lt; 5, so the fifth failed save lets the DbUpdateException
        /// reach the caller.
        /// </summary>
        private const int KeyGenerationAttempts = 5;

        private readonly BeasDbContext beasContext;
        /// <summary>
        /// Used only to read a written line back as a ReservationDto.
        /// </summary>
        private readonly IReservationsRepository reservationsService;
        /// <summary>
        /// Demand view read by the pre-assignment, one work order at a time.
        /// </summary>
        private readonly IWoReservationDemandsRepository woReservationDemandsService;
        /// <summary>
        /// Stock view used twice: for the availability check in CreateAsync and for the candidate
        /// list in the pre-assignment.
        /// </summary>
        private readonly IWoReservationStocksRepository woReservationStocksService;
        private readonly ISystemSettingsRepository settingsService;

        /// <summary>
        /// Issue method that lets a non-batch, non-serial line be pre-assigned; any other method
        /// skips the line as a manual issue.
        /// </summary>
        private const string BackflushIssueMethod = "B";

        // The switches that let the pre-assignment work batch- or serial-managed materials.
        private const string RetroBatchVariable = "fert_charge";
        private const string RetroSerialVariable = "fert_rserie";
        /// <summary>
        /// Also chooses the final sort key of candidates in Order. When it is missing it counts as
        /// NoBatchNumberFill.
        /// </summary>
        private const string BatchNumberFillVariable = "fert_batchnumfill";
        private const string RetroEnabledFlag = "J";

        // With no SAP batch/serial number-assignment mode selected, a batch- or serial-managed material is
        // not moved at all and is reported for a manual assignment.
        private const string NoBatchNumberFill = "n";

        /// <summary>
        /// Only candidate rows whose BatchStatus equals this value are drawn on.
        /// </summary>
        private const string ReleasedBatchStatus = "0";
        /// <summary>
        /// Warehouses whose BeasLocked column holds this value are staging warehouses; they rank
        /// first and are always eligible.
        /// </summary>
        private const string StagingWarehouseFlag = "B";

        public WoReservationsService(
            BeasDbContext beasContext,
            IReservationsRepository reservationsService,
            IWoReservationDemandsRepository woReservationDemandsService,
            IWoReservationStocksRepository woReservationStocksService,
            ISystemSettingsRepository settingsService)
        {
            this.beasContext = beasContext;
            this.reservationsService = reservationsService;
            this.woReservationDemandsService = woReservationDemandsService;
            this.woReservationStocksService = woReservationStocksService;
            this.settingsService = settingsService;
        }

        /// <summary>
        /// The checks run in a fixed order, and each one throws. Missing master data raises
        /// ValidationException, while a shortage raises InsufficientStockException. PreAssignAsync
        /// depends on that split: it treats only the shortage as "this stock row is used up" and
        /// lets every other exception end its run.
        /// </summary>
        public async Task<ReservationDto> CreateAsync(WoReservationRequestDto request, string currentUser)
        {
            // Runs first, so a deactivated module refuses before any lookup.
            await AssertReservationsEnabledAsync();

            var item = await RequireItemAsync(request.ItemCode);
            var warehouse = await RequireWarehouseAsync(request.WarehouseCode);
            // Only validates; the demand line itself is not used further.
            await RequireDemandLineAsync(request);

            // The carrier must be known before the stock check, because stock rows are matched on
            // the carrier's SysNumber.
            var carrier = await ResolveCarrierAsync(request, item);
            var stock = await RequireAvailableStockAsync(request, carrier);

            // The merge target is looked up only after the stock check passed. The added quantity
            // therefore has to fit what the view still shows as available, on top of what the
            // existing row holds.
            var existing = await FindMergeTargetAsync(request, carrier);
            if (existing is not null)
                return await MergeAsync(existing, request, item, currentUser);

            return await InsertAsync(request, item, warehouse, carrier, stock, currentUser);
        }

        // Deleting a BEAS reservation simply removes the line; no stock is moved.
        public async Task DeleteAsync(int docEntry, int lineNumber)
        {
            // Loaded with tracking so that Remove can delete it.
            var reservation = await beasContext.Reservations
                .FirstOrDefaultAsync(r => r.DocEntry == docEntry && r.LineNumber == lineNumber);

            if (reservation is null)
                throw new KeyNotFoundException($"Reservation with DocEntry '{docEntry}' and LineNumber '{lineNumber}' not found.");

            // CreatedBy is trimmed before comparing, so padded values still count as BEAS rows.
            // Any other type, creator or base type is refused, never silently skipped.
            if (reservation.ReservationType != ReservationTypeStock || (reservation.CreatedBy ?? "").Trim() != BeasCreator
                || (reservation.BaseType ?? "").Trim() != WorkOrderBaseType)
                throw new InvalidOperationException("Only BEAS reservations can be deleted.");

            beasContext.Reservations.Remove(reservation);
            await beasContext.SaveChangesAsync();
        }

        // Removing a work-order demand line removes the reservations earmarked for it as well, so they do
        // not linger as orphans.
        public async Task<int> DeleteForDemandLineAsync(int workOrderId, int workOrderPositionId, int bomLineId)
        {
            // Null base fields count as 0 here. A call with workOrderId 0, workOrderPositionId 0
            // and bomLineId 0 therefore also matches rows whose base keys are null.
            var rows = await beasContext.Reservations
                .Where(r => r.ReservationType == ReservationTypeStock
                    && (r.CreatedBy ?? "").Trim() == BeasCreator
                    && (r.BaseType ?? "").Trim() == WorkOrderBaseType
                    && (r.BaseDocEntry ?? 0) == workOrderId
                    && (r.BaseLineNum ?? 0) == workOrderPositionId
                    && (r.BaseLineNum2 ?? 0) == bomLineId)
                .ToListAsync();

            // Nothing to remove skips the SaveChangesAsync round trip; the caller receives 0.
            if (rows.Count == 0)
                return 0;

            beasContext.Reservations.RemoveRange(rows);
            await beasContext.SaveChangesAsync();
            // The count is the number of rows removed. Quantities are not summed.
            return rows.Count;
        }

        private async Task AssertReservationsEnabledAsync()
        {
            // Only the one switch is read.
            var settings = await settingsService.GetMapAsync([ReservationDisabledVariable]);
            // A missing value gives null and leaves the module on. A stored " j " becomes "J" and
            // turns it off.
            var disabled = settings.String(ReservationDisabledVariable)?.Trim().ToUpperInvariant();
            if (disabled == DisabledFlag)
                throw new ValidationException("The reservation module is deactivated.");
        }

        private async Task<ItemDB> RequireItemAsync(string itemCode)
        {
            // Read-only lookup; the item supplies the management flags and the ItemCode written to
            // the row.
            var item = await beasContext.Items.AsNoTracking().FirstOrDefaultAsync(i => i.ItemCode == itemCode);
            return item ?? throw new ValidationException($"Item '{itemCode}' does not exist.");
        }

        private async Task<WarehouseDB> RequireWarehouseAsync(string warehouseCode)
        {
            var warehouse = await beasContext.Warehouses.AsNoTracking().FirstOrDefaultAsync(w => w.WhsCode == warehouseCode);
            return warehouse ?? throw new ValidationException($"Warehouse '{warehouseCode}' does not exist.");
        }

        // Confirms that the addressed demand line exists and consumes the requested item.
        private async Task RequireDemandLineAsync(WoReservationRequestDto request)
        {
            // A demand line is addressed by the triple of work order, position and BOM line.
            var line = await beasContext.WorkOrderMaterials
                .AsNoTracking()
                .FirstOrDefaultAsync(m => m.DocEntry == request.WorkOrderId
                                          && m.LineNumber == request.WorkOrderPositionId
                                          && m.BomLineId == request.BomLineId);

            if (line is null)
                throw new ValidationException($"Work order demand line {request.WorkOrderId}/{request.WorkOrderPositionId}/{request.BomLineId} does not exist.");

            // Ordinal comparison of the loaded line's item, so "ab" and "AB" count as different
            // items.
            if (line.ItemCode != request.ItemCode)
                throw new ValidationException($"Work order demand line {request.WorkOrderId}/{request.WorkOrderPositionId}/{request.BomLineId} " +
                                              $"consumes item '{line.ItemCode}', not '{request.ItemCode}'.");
        }

        /// <summary>
        /// Resolves which batch or serial number the reservation sits on. A positive SysNumber
        /// wins; otherwise the trimmed DistNumber is matched case-insensitively. Batch management
        /// is checked first, so an item flagged both ways is handled as batch-managed. An unmanaged
        /// item gets (0, "", ""), which matches stock rows with SysNumber 0 and merge rows with an
        /// empty DistNumber.
        /// </summary>
        private async Task<StockCarrier> ResolveCarrierAsync(WoReservationRequestDto request, ItemDB item)
        {
            var requested = (request.DistNumber ?? "").Trim();
            var requestedLowered = requested.ToLower();
            // Null, 0 and negative SysNumbers all fall back to matching by name.
            var sysNumber = request.SysNumber is > 0 ? request.SysNumber : (int?)null;
            // Only used in error messages, e.g. "#17" for SysNumber 17 or "'LOT-A'" for a name.
            var carrier = sysNumber.HasValue ? $"#{sysNumber}" : $"'{requested}'";

            if (item.ManageBatchNumbers == YesFlag)
            {
                var batchQuery = beasContext.BatchNumbers.AsNoTracking()
                    .Where(b => b.ItemCode == item.ItemCode);
                batchQuery = sysNumber.HasValue
                    ? batchQuery.Where(b => b.SysNumber == sysNumber)
                    : batchQuery.Where(b => (b.DistNumber ?? "").ToLower() == requestedLowered);
                var batch = await batchQuery.FirstOrDefaultAsync();
                if (batch is null)
                    throw new ValidationException($"Batch number {carrier} does not exist for item '{item.ItemCode}'.");

                // For batches, the BatchNum column receives the batch's DistNumber.
                return new StockCarrier(batch.SysNumber ?? 0, batch.DistNumber ?? "", batch.DistNumber ?? "");
            }

            if (item.ManageSerialNumbers == YesFlag)
            {
                var serialQuery = beasContext.SerialNumbers.AsNoTracking()
                    .Where(s => s.ItemCode == item.ItemCode);
                serialQuery = sysNumber.HasValue
                    ? serialQuery.Where(s => s.SysNumber == sysNumber)
                    : serialQuery.Where(s => (s.DistNumber ?? "").ToLower() == requestedLowered);
                var serial = await serialQuery.FirstOrDefaultAsync();
                if (serial is null)
                    throw new ValidationException($"Serial number {carrier} does not exist for item '{item.ItemCode}'.");

                // Math.Abs lets both 1 and -1 through; 2 or 0.5 is refused.
                if (Math.Abs(request.Quantity) != SerialReservationQuantity)
                    throw new ValidationException($"Serial-number managed item '{item.ItemCode}' can only be reserved with quantity 1.");

                // For serials, the BatchNum column receives the SysNumber as text, e.g. 42 becomes
                // "42".
                return new StockCarrier(serial.SysNumber ?? 0, serial.DistNumber ?? "", (serial.SysNumber ?? 0).ToString());
            }

            return new StockCarrier(0, "", "");
        }

        /// <summary>
        /// Narrows the stock view to the demand line and warehouse, then to exactly this warehouse,
        /// carrier SysNumber, trimmed bin and trimmed RFID. A missing row behaves like zero
        /// availability.
        /// </summary>
        private async Task<WoReservationStockDto> RequireAvailableStockAsync(WoReservationRequestDto request, StockCarrier carrier)
        {
            var bin = (request.BinCode ?? "").Trim();
            var rfid = (request.Rfid ?? "").Trim();

            var stock = await woReservationStocksService
                .Get(request.ItemCode, request.Version, request.WorkOrderId, request.WorkOrderPositionId, request.BomLineId, request.WarehouseCode)
                .FirstOrDefaultAsync(s => s.WarehouseCode == request.WarehouseCode
                                          && s.SysNumber == carrier.SysNumber
                                          && s.BinCode == bin
                                          && s.Rfid == rfid);

            var available = stock?.Available ?? 0;
            // With 5 available and 6 requested, this throws "Available: 5, requested: 6". The
            // 0.###### format prints up to six decimals and no trailing zeros.
            if (stock is null || request.Quantity > available)
                throw new InsufficientStockException($"Stock is not sufficient. Available: {available:0.######}, requested: {request.Quantity:0.######}.");

            return stock;
        }

        // An existing reservation of the same stock for the same demand line takes the new quantity
        // instead of a second line being written.
        private Task<ReservationDB?> FindMergeTargetAsync(WoReservationRequestDto request, StockCarrier carrier)
        {
            // Trimmed just as BuildRowAsync stores them, so rows this service inserted are found
            // again.
            var bin = (request.BinCode ?? "").Trim();
            var rfid = (request.Rfid ?? "").Trim();

            // The match is on DistNumber, not SysNumber, and only BEAS rows, which delete accepts,
            // are merged into. When several rows match, the oldest DocEntry and LineNumber wins.
            return beasContext.Reservations
                .Where(r => r.ReservationType == ReservationTypeStock
                    && (r.CreatedBy ?? "").Trim() == BeasCreator
                    && r.ItemCode == request.ItemCode
                    && r.WarehouseCode == request.WarehouseCode
                    && (r.DistNumber ?? "") == carrier.DistNumber
                    && (r.BinCode ?? "") == bin
                    && (r.Rfid ?? "") == rfid
                    && (r.BaseType ?? "").Trim() == WorkOrderBaseType
                    && (r.BaseDocEntry ?? 0) == request.WorkOrderId
                    && (r.BaseLineNum ?? 0) == request.WorkOrderPositionId
                    && (r.BaseLineNum2 ?? 0) == request.BomLineId)
                .OrderBy(r => r.DocEntry)
                .ThenBy(r => r.LineNumber)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// The entity is tracked from FindMergeTargetAsync, so SaveChangesAsync writes the new
        /// values. QuantityOrigReserved is reset to the new total, e.g. 3 + 2 gives 5 for both. The
        /// serial guard refuses only when the row holds a positive quantity; a serial row at 0 is
        /// reused.
        /// </summary>
        private async Task<ReservationDto> MergeAsync(ReservationDB existing, WoReservationRequestDto request, ItemDB item, string currentUser)
        {
            if (item.ManageSerialNumbers == YesFlag && (existing.Quantity ?? 0) > 0)
                throw new InvalidOperationException($"Serial number '{existing.DistNumber}' is already reserved for this demand line.");

            // Local time, the same clock BuildRowAsync uses for created and modified stamps.
            var now = DateTime.Now;
            existing.Quantity = (existing.Quantity ?? 0) + request.Quantity;
            existing.QuantityOrigReserved = existing.Quantity;
            existing.ModifiedTimestamp = now;
            existing.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();
            return await LoadWrittenLineAsync(existing.DocEntry, existing.LineNumber);
        }

        /// <summary>
        /// Each attempt opens its own transaction and rebuilds the row, so keys are re-read from
        /// the current maximum. A non-relational provider runs without a transaction. Detaching the
        /// failed row stops the next SaveChangesAsync from re-inserting it with the stale keys.
        /// When a DocEntry is supplied, a retry can only move LineNumber and InternalKey. Any other
        /// exception leaves the loop through finally, where the uncommitted transaction is
        /// disposed.
        /// </summary>
        private async Task<ReservationDto> InsertAsync(WoReservationRequestDto request, ItemDB item, WarehouseDB warehouse,
            StockCarrier carrier, WoReservationStockDto stock, string currentUser)
        {
            for (var attempt = 1; ; attempt++)
            {
                // Serializable isolation keeps the maximum reads inside BuildRowAsync and the
                // insert in one isolated unit.
                var transaction = beasContext.Database.IsRelational()
                    ? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable)
                    : null;

                try
                {
                    var row = await BuildRowAsync(request, item, warehouse, carrier, stock, currentUser);
                    beasContext.Reservations.Add(row);

                    try
                    {
                        await beasContext.SaveChangesAsync();
                        if (transaction is not null)
                            await transaction.CommitAsync();

                        // Read back after the commit, so the result reflects the stored row.
                        return await LoadWrittenLineAsync(row.DocEntry, row.LineNumber);
                    }
                    catch (DbUpdateException) when (attempt < KeyGenerationAttempts)
                    {
                        // The primary key generation is not defined as an identity column, so a concurrent
                        // reservation can acquire the same key between reading the maximum and saving.
                        beasContext.Entry(row).State = EntityState.Detached;
                        if (transaction is not null)
                            await transaction.RollbackAsync();
                    }
                }
                finally
                {
                    if (transaction is not null)
                        await transaction.DisposeAsync();
                }
            }
        }

        private async Task<ReservationDB> BuildRowAsync(WoReservationRequestDto request, ItemDB item, WarehouseDB warehouse,
            StockCarrier carrier, WoReservationStockDto stock, string currentUser)
        {
            var docEntry = request.DocEntry is > 0 ? request.DocEntry.Value : await NextDocEntryAsync();
            // The cast to int? makes MaxAsync return null on no rows instead of throwing, and the
            // ?? turns that into 0.
            var lineNumber = (await beasContext.Reservations.Where(r => r.DocEntry == docEntry).MaxAsync(r => (int?)r.LineNumber) ?? 0) + 1;
            var internalKey = (await beasContext.Reservations.MaxAsync(r => (int?)r.InternalKey) ?? 0) + 1;
            var now = DateTime.Now;

            return new ReservationDB
            {
                DocEntry = docEntry,
                LineNumber = lineNumber,
                InternalKey = internalKey,
                ReservationType = ReservationTypeStock,
                InvLockLevel = DetailLockLevel,
                CreatedBy = BeasCreator,
                BaseType = WorkOrderBaseType,
                BaseDocEntry = request.WorkOrderId,
                BaseLineNum = request.WorkOrderPositionId,
                BaseLineNum2 = request.BomLineId,
                ItemCode = item.ItemCode,
                WarehouseCode = warehouse.WhsCode,
                BatchNum = carrier.BatchNumber,
                DistNumber = carrier.DistNumber,
                SysNumber = carrier.SysNumber,
                BinCode = (request.BinCode ?? "").Trim(),
                Rfid = (request.Rfid ?? "").Trim(),
                Version = stock.Version,
                Quantity = request.Quantity,
                QuantityOrigReserved = request.Quantity,
                Lifetime = now.AddDays(LifetimeDays),
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };
        }

        private async Task<int> NextDocEntryAsync()
        {
            // The same nullable cast: an empty table yields DocEntry 1.
            var maximum = await beasContext.Reservations.MaxAsync(r => (int?)r.DocEntry);
            return (maximum ?? 0) + 1;
        }

        private async Task<ReservationDto> LoadWrittenLineAsync(int docEntry, int lineNumber)
        {
            var written = await reservationsService.GetByKeyAsync(docEntry, lineNumber);
            return written ?? throw new InvalidOperationException($"Reservation with DocEntry '{docEntry}' and LineNumber '{lineNumber}' could not be read back after writing.");
        }

        /// <summary>
        /// Reserves the open requirement of the selected work order demand lines.
        /// </summary>
        public async Task<WoPreAssignResultDto> PreAssignAsync(WoPreAssignRequestDto request, string currentUser)
        {
            // Checked once for the run; each CreateAsync below checks it again.
            await AssertReservationsEnabledAsync();

            // Settings, lines, issue methods and staging warehouses are loaded once, before the
            // loop, and then only read.
            var setup = await LoadPreAssignSetupAsync();
            var lines = await LoadRequestedLinesAsync(request);
            var issueMethods = await LoadIssueMethodsAsync(lines);
            var stagingWarehouses = await LoadStagingWarehouseCodesAsync();

            // One document for the whole run.
            var docEntry = request.DocEntry is > 0 ? request.DocEntry.Value : await NextDocEntryAsync();

            // Shared by all lines of the run. Two lines drawing on the same batch therefore do not
            // both count the view's full availability.
            var ledger = new StockLedger();
            var results = new List<WoPreAssignLineResultDto>();
            var allocationCount = 0;
            // Set once any line is skipped for a missing batch or serial number assignment mode.
            var notAssignedBatchNumbers = false;

            foreach (var line in lines)
            {
                var requirement = line.Requirement;
                // Open quantity is the requirement minus what stock reservations already hold. A
                // requirement of 10 with 4 reserved gives 6; with 12 reserved it gives -2, which
                // is reported as NothingOpen.
                var required = requirement - await StockReservedForLineAsync(line);

                // A skipped line still gets a result with 0 allocated.
                var skipReason = SkipReason(line, issueMethods, setup, required);
                if (skipReason is not null)
                {
                    notAssignedBatchNumbers |= skipReason == WoPreAssignOutcome.SkippedBatchNumbersNotAssigned;
                    results.Add(LineResult(line, required, 0, skipReason.Value));
                    continue;
                }

                var candidates = await LoadCandidatesAsync(line, request.PriorityWarehouseCode, stagingWarehouses, setup);

                // The quantity reserved for the line, summed over its candidates.
                decimal allocated = 0;
                foreach (var candidate in candidates)
                {
                    // The remainder shrinks as candidates are used. With 6 required, candidate A
                    // offering 4 gives 4, and candidate B is then asked for at most 2.
                    var quantity = TakeFrom(candidate, ledger, line, required - allocated);
                    if (quantity <= 0)
                        continue;

                    try
                    {
                        // Each allocation goes through the full CreateAsync path, so it is
                        // validated again. If the line already has a BEAS reservation on the same
                        // stock, the quantity is added to it; otherwise a new line is written into
                        // the run's document.
                        await CreateAsync(ReserveRequest(line, candidate, quantity, docEntry), currentUser);
                    }
                    catch (InsufficientStockException)
                    {
                        ledger.Exhaust(candidate);
                        continue;
                    }

                    // The ledger changes only after the reservation was stored.
                    ledger.Allocate(candidate, quantity);
                    allocated += quantity;
                    allocationCount++;

                    if (allocated >= required)
                        break;
                }

                // The outcome compares what was allocated with the open quantity computed before
                // the candidates were worked.
                results.Add(LineResult(line, required, allocated, Covered(required, allocated)));
            }

            return new WoPreAssignResultDto
            {
                Lines = results,
                AllocationCount = allocationCount,
                DocEntry = docEntry,
                NotAssignedBatchNumbers = notAssignedBatchNumbers
            };
        }

        // The demand lines of the selected work orders, reading one work order's view per work order.
        private async Task<IReadOnlyList<WoReservationDemandDto>> LoadRequestedLinesAsync(WoPreAssignRequestDto request)
        {
            // Reads the demand view once per distinct work order, then keeps only the requested
            // triples. A requested triple the view does not return gets no result line at all. The
            // sort by work order, position and BOM line sets which line reaches contested stock
            // first, whatever order the request listed.
            var lines = new List<WoReservationDemandDto>();
            foreach (var workOrderId in request.Lines.Select(l => l.WorkOrderId).Distinct())
                lines.AddRange(await woReservationDemandsService.Get(workOrderId).ToListAsync());

            var requested = request.Lines
                .Select(l => (l.WorkOrderId, l.WorkOrderPositionId, l.BomLineId))
                .ToHashSet();

            return lines
                .Where(l => requested.Contains((l.WorkOrderId, l.WorkOrderPositionId, l.BomLineId)))
                .OrderBy(l => l.WorkOrderId)
                .ThenBy(l => l.WorkOrderPositionId)
                .ThenBy(l => l.BomLineId)
                .ToList();
        }

        // What stock reservations already hold for the line, whether it is their base or their link.
        private async Task<decimal> StockReservedForLineAsync(WoReservationDemandDto line)
            => await beasContext.Reservations.AsNoTracking()
                .Where(r => r.ReservationType == ReservationTypeStock
                    && (r.BaseType == WorkOrderBaseType && r.BaseDocEntry == line.WorkOrderId
                            && r.BaseLineNum == line.WorkOrderPositionId && r.BaseLineNum2 == line.BomLineId
                        || r.LinkType == WorkOrderBaseType && r.LinkDocEntry == line.WorkOrderId
                            && r.LinkLineNum == line.WorkOrderPositionId && r.LinkLineNum2 == line.BomLineId))
                .SumAsync(r => (decimal?)r.Quantity) ?? 0;

        private async Task<PreAssignSetup> LoadPreAssignSetupAsync()
        {
            // All three switches are read in one call.
            var setup = await settingsService.GetMapAsync([RetroBatchVariable, RetroSerialVariable, BatchNumberFillVariable]);

            // A missing setting becomes NoBatchNumberFill. A present but null value becomes "",
            // which matches neither "n" nor any sort key, so such lines are worked and sorted by
            // DistNumber.
            var batchNumberFill = setup.TryGetValue(BatchNumberFillVariable, out var fill) ? (fill ?? "").Trim().ToLowerInvariant() : NoBatchNumberFill;

            // Each switch is on only when its normalized value equals RetroEnabledFlag.
            return new PreAssignSetup(Flag(setup, RetroBatchVariable) == RetroEnabledFlag, Flag(setup, RetroSerialVariable) == RetroEnabledFlag, batchNumberFill);
        }

        /// <summary>
        /// A missing variable gives "" and counts as off.
        /// </summary>
        private static string Flag(IReadOnlyDictionary<string, string> setup, string variableId)
            => (setup.String(variableId) ?? "").Trim().ToUpperInvariant();

        // The issue method of every line's item, for the backflush check the view does not carry.
        private async Task<IReadOnlyDictionary<string, string>> LoadIssueMethodsAsync(IReadOnlyList<WoReservationDemandDto> lines)
        {
            // Empty item codes are dropped. Codes with no item row are absent from the map, so
            // those lines count as not backflushed.
            var itemCodes = lines.Select(l => l.ItemCode ?? "").Where(c => c.Length > 0).Distinct().ToList();
            var items = await beasContext.Items.AsNoTracking()
                .Where(i => itemCodes.Contains(i.ItemCode))
                .ToListAsync();

            return items.ToDictionary(i => i.ItemCode, i => i.IssueMethod ?? "");
        }

        private async Task<IReadOnlyList<string>> LoadStagingWarehouseCodesAsync()
            => await beasContext.Warehouses.AsNoTracking()
                .Where(w => (w.BeasLocked ?? "") == StagingWarehouseFlag)
                .Select(w => w.WhsCode)
                .ToListAsync();

        /// <summary>
        /// Why a line is not worked at all, or null when it is worked.
        /// </summary>
        private static WoPreAssignOutcome? SkipReason(WoReservationDemandDto line, IReadOnlyDictionary<string, string> issueMethods, PreAssignSetup setup, decimal required)
        {
            // The order of checks decides the reported outcome. A line that is not auto-assignable
            // reports SkippedManualIssue even when nothing is open. A batch-managed line with
            // nothing open reports NothingOpen rather than SkippedBatchNumbersNotAssigned.
            if (!IsAutoAssignable(line, issueMethods, setup))
                return WoPreAssignOutcome.SkippedManualIssue;

            if (required <= 0)
                return WoPreAssignOutcome.NothingOpen;

            if (setup.BatchNumberFill == NoBatchNumberFill && IsBatchOrSerialManaged(line))
                return WoPreAssignOutcome.SkippedBatchNumbersNotAssigned;

            return null;
        }

        /// <summary>
        /// Whether the line may be reserved automatically: a batch- or serial-managed material when the
        /// pre-assignment selects that kind, otherwise only an item issued by backflush.
        /// </summary>
        private static bool IsAutoAssignable(WoReservationDemandDto line, IReadOnlyDictionary<string, string> issueMethods, PreAssignSetup setup)
        {
            // Either switch makes a managed line eligible whatever its issue method.
            if (setup.RetroBatchNumbers && line.ManageBatchNumbers == YesFlag)
                return true;

            if (setup.RetroSerialNumbers && line.ManageSerialNumbers == YesFlag)
                return true;

            // An unmanaged line, or a managed one whose switch is off, needs its item's issue
            // method to be backflush.
            return issueMethods.TryGetValue(line.ItemCode ?? "", out var issueMethod) && issueMethod == BackflushIssueMethod;
        }

        private static bool IsBatchOrSerialManaged(WoReservationDemandDto line)
            => line.ManageBatchNumbers == YesFlag || line.ManageSerialNumbers == YesFlag;

        /// <summary>
        /// The stock a line may be reserved against, in the order the ranking names.
        /// </summary>
        private async Task<IReadOnlyList<WoReservationStockDto>> LoadCandidatesAsync(WoReservationDemandDto line, string? priorityWarehouseCode, IReadOnlyList<string> stagingWarehouses, PreAssignSetup setup)
        {
            // The priority warehouse is handed to the view; how the view applies it is decided
            // there.
            var stocks = await woReservationStocksService
                .Get(line.ItemCode ?? "", line.Version, line.WorkOrderId, line.WorkOrderPositionId, line.BomLineId, priorityWarehouseCode)
                .ToListAsync();

            // Without a priority warehouse, only the staging warehouses and the line's planned warehouse
            // are drawn on.
            if (string.IsNullOrEmpty(priorityWarehouseCode))
                stocks = stocks.Where(r => stagingWarehouses.Contains(r.WarehouseCode) || r.WarehouseCode == line.WarehouseCode).ToList();

            // Only released batches, and only the line's version when it names one.
            stocks = stocks
                .Where(r => r.BatchStatus == ReleasedBatchStatus)
                .Where(r => string.IsNullOrEmpty(line.Version) || (r.Version ?? "") == line.Version)
                .ToList();

            return Order(stocks, line, stagingWarehouses, setup);
        }

        // Already assigned stock goes first, then the warehouse tier, the line's default bin and the
        // batch-number sort of the setup.
        private static IReadOnlyList<WoReservationStockDto> Order(IReadOnlyList<WoReservationStockDto> rows, WoReservationDemandDto line, IReadOnlyList<string> stagingWarehouses, PreAssignSetup setup)
        {
            // Sort keys in order: assigned stock first, then tier 1 to 3, then rows in the line's
            // default bin. A line with no default bin gives every row false here, so that key does
            // not reorder anything.
            var ordered = rows
                .OrderByDescending(r => r.Assigned)
                .ThenBy(r => WarehouseTier(r, line, stagingWarehouses))
                .ThenByDescending(r => !string.IsNullOrEmpty(line.DefaultBinCode) && r.BinCode == line.DefaultBinCode);

            // The lowered setting picks the last key. An unrecognized or empty value sorts by
            // DistNumber, and NoBatchNumberFill adds no key. Batch- and serial-managed lines never
            // reach that branch, because SkipReason stops them first.
            return setup.BatchNumberFill switch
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

        // Staging warehouses come first, then the line's planned warehouse, then any other.
        private static int WarehouseTier(WoReservationStockDto row, WoReservationDemandDto line, IReadOnlyList<string> stagingWarehouses)
        {
            // A staging warehouse that is also the line's planned warehouse ranks as staging.
            if (stagingWarehouses.Contains(row.WarehouseCode))
                return StagingTier;

            return row.WarehouseCode == line.WarehouseCode ? PlannedWarehouseTier : OtherWarehouseTier;
        }

        /// <summary>
        /// The quantity moved from a candidate: a serial-managed line is filled by one serial number at a
        /// time, whole, from a row that carries one; any other quantity is the smaller of what the row
        /// offers and what the line still needs.
        /// </summary>
        private static decimal TakeFrom(WoReservationStockDto candidate, StockLedger ledger, WoReservationDemandDto line, decimal remaining)
        {
            // Reads from the ledger, not the raw view, so earlier allocations of the run are
            // already deducted.
            var available = ledger.Available(candidate);

            // With 1 available and 0.5 remaining, this returns 0, so a fractional remainder of a
            // serial line stays open.
            if (line.ManageSerialNumbers == YesFlag)
                return available >= SerialReservationQuantity && remaining >= SerialReservationQuantity
                    ? SerialReservationQuantity
                    : 0;

            // With 4 available and 6 remaining, this returns 4. A used-up row gives 0 or less, and
            // the caller skips it.
            return Math.Min(available, remaining);
        }

        // The request CreateAsync receives for a candidate, within the run's document.
        private static WoReservationRequestDto ReserveRequest(WoReservationDemandDto line, WoReservationStockDto candidate, decimal quantity, int docEntry)
            => new()
            {
                WorkOrderId = line.WorkOrderId,
                WorkOrderPositionId = line.WorkOrderPositionId,
                BomLineId = line.BomLineId,
                ItemCode = candidate.ItemCode,
                WarehouseCode = candidate.WarehouseCode,
                Quantity = quantity,
                DistNumber = candidate.DistNumber,
                SysNumber = candidate.SysNumber,
                BinCode = candidate.BinCode,
                Rfid = candidate.Rfid,
                Version = line.Version,
                DocEntry = docEntry
            };

        /// <summary>
        /// With 6 required, 6 gives Reserved, 4 gives PartiallyReserved and 0 gives NotCovered.
        /// </summary>
        private static WoPreAssignOutcome Covered(decimal required, decimal allocated)
        {
            if (allocated >= required)
                return WoPreAssignOutcome.Reserved;

            return allocated > 0 ? WoPreAssignOutcome.PartiallyReserved : WoPreAssignOutcome.NotCovered;
        }

        /// <summary>
        /// Negative figures are clamped for display. A required value of -2 shows as 0, and with 6
        /// required and 6 allocated the shortage is 0.
        /// </summary>
        private static WoPreAssignLineResultDto LineResult(WoReservationDemandDto line, decimal required, decimal allocated, WoPreAssignOutcome outcome)
            => new()
            {
                WorkOrderId = line.WorkOrderId,
                WorkOrderPositionId = line.WorkOrderPositionId,
                BomLineId = line.BomLineId,
                ItemCode = line.ItemCode,
                UnitOfMeasure = line.UnitOfMeasure,
                Required = required > 0 ? required : 0,
                Allocated = allocated,
                Shortage = required - allocated > 0 ? required - allocated : 0,
                Outcome = outcome,
                ReasonKey = ReasonKeys.GetValueOrDefault(outcome)
            };

        /// <summary>
        /// Tiers sort ascending, so a lower number is drawn on first.
        /// </summary>
        private const int StagingTier = 1;
        private const int PlannedWarehouseTier = 2;
        private const int OtherWarehouseTier = 3;

        // A serial number is reserved one unit at a time.
        private const decimal SerialReservationQuantity = 1m;

        /// <summary>
        /// A fully reserved line carries a null reason key.
        /// </summary>
        private static readonly Dictionary<WoPreAssignOutcome, string?> ReasonKeys = new()
        {
            [WoPreAssignOutcome.Reserved] = null,
            [WoPreAssignOutcome.PartiallyReserved] = "WO_RESERVATION.PRE_ASSIGN.PARTIALLY_RESERVED",
            [WoPreAssignOutcome.NotCovered] = "WO_RESERVATION.PRE_ASSIGN.NOT_COVERED",
            [WoPreAssignOutcome.NothingOpen] = "WO_RESERVATION.PRE_ASSIGN.NOTHING_OPEN",
            [WoPreAssignOutcome.SkippedManualIssue] = "WO_RESERVATION.PRE_ASSIGN.SKIPPED_MANUAL_ISSUE",
            [WoPreAssignOutcome.SkippedBatchNumbersNotAssigned] = "WO_RESERVATION.PRE_ASSIGN.BATCH_NUMBERS_NOT_ASSIGNED"
        };

        /// <summary>
        /// SysNumber matches stock rows, DistNumber matches merge targets, and BatchNumber is what
        /// BuildRowAsync writes into BatchNum.
        /// </summary>
        private sealed record StockCarrier(int SysNumber, string DistNumber, string BatchNumber);

        // The SAP settings the pre-assignment reacts to, read once per call.
        private sealed record PreAssignSetup(bool RetroBatchNumbers, bool RetroSerialNumbers, string BatchNumberFill);

        // What the same run has already taken from each stock row, tracked at the batch, load-carrier and
        // detail level.
        private sealed class StockLedger
        {
            /// <summary>
            /// Record equality means two view rows with the same five values share one ledger
            /// entry.
            /// </summary>
            private sealed record StockKey(string ItemCode, string WarehouseCode, int SysNumber, string Rfid, string BinCode);

            /// <summary>
            /// Remaining quantity of one row at three levels: the whole batch, the load carrier and
            /// the row itself.
            /// </summary>
            private sealed class LevelAvailability
            {
                public LevelAvailability(decimal batch, decimal luid, decimal detail)
                {
                    Batch = batch;
                    Luid = luid;
                    Detail = detail;
                }

                public decimal Batch { get; set; }
                public decimal Luid { get; set; }
                public decimal Detail { get; set; }

                /// <summary>
                /// The row can give no more than its tightest level. With batch 10, load carrier 6
                /// and detail 8, it offers 6.
                /// </summary>
                public decimal Offered => Math.Min(Detail, Math.Min(Luid, Batch));
            }

            /// <summary>
            /// Entries appear on a row's first Available call; Allocate and Exhaust only touch
            /// entries already present.
            /// </summary>
            private readonly Dictionary<StockKey, LevelAvailability> rows = new();

            public decimal Available(WoReservationStockDto row)
            {
                var key = KeyOf(row);
                if (!rows.TryGetValue(key, out var level))
                {
                    // Seeded once per key, so later calls keep the running figures.
                    level = Seed(key, row);
                    rows[key] = level;
                }

                return level.Offered;
            }

            /// <summary>
            /// Marks a row as having nothing left, after a reservation from it was refused.
            /// </summary>
            public void Exhaust(WoReservationStockDto row)
            {
                // An unseen row is left alone. In the pre-assignment, Available has always seeded
                // the row before it can be exhausted.
                if (!rows.TryGetValue(KeyOf(row), out var level))
                    return;

                // Only this row is zeroed. Other rows of the same batch keep their figures.
                level.Batch = 0;
                level.Luid = 0;
                level.Detail = 0;
            }

            /// <summary>
            /// Starts a row's availability from the view, capped by what the tracked rows of the same
            /// batch and load carrier still offer.
            /// </summary>
            private LevelAvailability Seed(StockKey key, WoReservationStockDto row)
            {
                // Starts from the view and lowers the figure to what tracked siblings still show.
                // If the view reports 10 at batch level but a tracked row of the same batch is
                // down to 7 after taking 3, the new row starts at 7. Detail is taken from the view
                // unchanged.
                var batch = row.AvailableBatchLevel;
                var luid = row.AvailableLuidLevel;

                foreach (var (other, level) in rows)
                {
                    if (other.ItemCode != key.ItemCode || other.WarehouseCode != key.WarehouseCode || other.SysNumber != key.SysNumber)
                        continue;

                    batch = Math.Min(batch, level.Batch);
                    // Only siblings on the same non-empty RFID can lower the load-carrier level.
                    if (SharesALoadCarrier(other, key))
                        luid = Math.Min(luid, level.Luid);
                }

                return new LevelAvailability(batch, luid, row.AvailableDetailLevel);
            }

            public void Allocate(WoReservationStockDto row, decimal quantity)
            {
                var key = KeyOf(row);

                // Subtracts from every tracked row of the same item, warehouse and SysNumber at
                // batch level. It also subtracts at carrier level for a shared RFID, and at detail
                // level for the same RFID and bin, which includes the row itself. Taking 3 from a
                // row without an RFID lowers its Batch and Detail by 3 and leaves its Luid
                // unchanged.
                foreach (var (other, level) in rows)
                {
                    if (other.ItemCode != key.ItemCode || other.WarehouseCode != key.WarehouseCode || other.SysNumber != key.SysNumber)
                        continue;

                    level.Batch -= quantity;
                    if (SharesALoadCarrier(other, key))
                        level.Luid -= quantity;
                    if (other.Rfid == key.Rfid && other.BinCode == key.BinCode)
                        level.Detail -= quantity;
                }
            }

            // Rows share a load carrier only when it has an RFID.
            private static bool SharesALoadCarrier(StockKey other, StockKey key)
                => key.Rfid.Length > 0 && other.Rfid == key.Rfid;

            private static StockKey KeyOf(WoReservationStockDto row)
                => new(row.ItemCode, row.WarehouseCode, row.SysNumber, row.Rfid, row.BinCode);
        }
    }
}
