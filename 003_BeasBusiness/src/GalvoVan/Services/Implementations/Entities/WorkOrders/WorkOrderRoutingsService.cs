/*
 * Reads, creates, updates, deletes and renumbers the operations of a work order position, each
 * keyed by DocEntry, LineNumber and PosId, through one BeasDbContext. Every write except delete
 * first validates the DTO and requires the position to exist, be open and be changeable; create
 * and update also require any given resource and operation code to exist. Create derives PosId,
 * SortId, Number, row number and structure info from the position's existing rows inside a
 * serializable transaction when the provider is relational. Update enforces the closed-row rule,
 * clears the schedule on deactivation and closes linked materials, while delete checks for
 * referring rows and then removes dependent rows and unlinks materials and slave operations in one
 * transaction. Planned times combine a company setup value, the position's planned quantity and
 * each operation's times through PlannedMinutes.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPool;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderRoutingsService : IWorkOrderRoutingsRepository
    {
        /// <summary>
        /// Untracked and projected through the mapper, so reads never pick up pending tracked
        /// changes; GetByKeyAsync builds on it, and create and update return rows re-read through
        /// it after saving.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDto> Get() => beasContext.WorkOrderRoutings.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderRouting.WorkOrderRoutingMapper.FromDbToDto);
        /// <summary>
        /// PosIds grow in steps of this size from the current maximum, and RenumberAsync multiplies
        /// the sort counter by it for PositionText.
        /// </summary>
        private const int DefaultPosIdStep = 10;
        /// <summary>
        /// Matched against Reservations.BaseType when a closing operation deletes its materials'
        /// reservations.
        /// </summary>
        private const string ReservationWorkOrderBaseType = "wo";
        /// <summary>
        /// Compared with the setup's trimmed, lower-cased VariableId, so it has to stay lower case.
        /// </summary>
        private const string TimeSumTypeKey = "timetyp_sp";
        /// <summary>
        /// Used when the global setup row is missing or has a null value; that value is trimmed,
        /// and it picks the full handling + run + teardown sum.
        /// </summary>
        private const string DefaultTimeSumType = "S";

        /// <summary>
        /// Shared by all methods; material rows changed in CloseLinkedMaterialsAsync stay tracked
        /// here and are saved by UpdateAsync's own SaveChangesAsync.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public WorkOrderRoutingsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Gives null when no row has all three key values.
        /// </summary>
        public Task<WorkOrderRoutingDto?> GetByKeyAsync(int docEntry, int lineNumber, int posId) =>
            Get()
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId);

        /// <summary>
        /// Returns one entry per operation in PosId order. If the position is missing or its
        /// planned quantity is null, the quantity is 0, which zeroes the scaled part of every time
        /// unless quantityPer is 0.
        /// </summary>
        public async Task<IReadOnlyList<WorkOrderOperationPlannedTimeDto>> GetPlannedTimesAsync(int docEntry, int lineNumber, CancellationToken ct = default)
        {
            // a. the sum-type rule from the company setup (KEY "timetyp_sp", the global row)
            string sumType = (await beasContext.BeasSysSetup.AsNoTracking()
                    .Where(x => x.VariableId.Trim().ToLower() == TimeSumTypeKey && x.User.Trim() == "")
                    .Select(x => x.Value)
                    .FirstOrDefaultAsync(ct))
                ?.Trim() ?? DefaultTimeSumType;

            // b. the position's planned quantity - drives the x / quantityper factor
            decimal operationQuantity = await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .Select(x => x.QuantityPlanned ?? 0m)
                .FirstOrDefaultAsync(ct);

            // c. the operations with their times; the planned-time number itself is the shared
            //    PlannedMinutes() helper, applied below.
            var rows = await beasContext.WorkOrderRoutings.AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .Select(x => new
                {
                    x.PosId,
                    WithoutTime = beasContext.OperationTypes.Where(t => t.Code == x.OperationType).Select(t => t.WithoutTime).FirstOrDefault(),
                    x.HandlingTime,
                    x.PlannedRunTime,
                    x.TeardownTime,
                    x.SetupTime2,
                    x.QuantityPer,
                    x.Utilization,
                    x.OperationCount,
                    x.ScrapPercent,
                    TimeEfficiency = x.Resource == null ? null : x.Resource.TimeEfficiency,
                    x.TimePerQuantity
                })
                .OrderBy(x => x.PosId)
                .ToListAsync(ct);

            // Operations whose operation type has WithoutTime 1 get null minutes; any other value,
            // including no matching type, is computed.
            return rows
                .Select(row => new WorkOrderOperationPlannedTimeDto
                {
                    PosId = row.PosId,
                    PlannedMinutes = row.WithoutTime == 1
                        ? null
                        : PlannedMinutes(sumType.Trim(), row.HandlingTime, row.PlannedRunTime, row.TeardownTime, row.SetupTime2,
                            row.QuantityPer, operationQuantity, row.Utilization, row.OperationCount, row.ScrapPercent, row.TimeEfficiency, row.TimePerQuantity)
                })
                .ToList();
        }

        // The planned working time of one operation, in minutes:
        //   base         = sum type S: handling + runtime + teardown | N,E: runtime | P: the single largest time
        //   × (operationQuantity / quantityPer, or 1 if quantityPer=0) / utilization
        //   × operationCount × (1 + scrapPercent/100) × (100/timeEfficiency) + setupTime2, × timePerQuantity (1 if 0)
        // operationQuantity is the position's planned quantity; a 0 utilization, count, efficiency or time-per-quantity counts as 1.
        internal static decimal PlannedMinutes(string sumType, decimal? handling, decimal? run, decimal? teardown, decimal? setup,
            decimal? quantityPer, decimal operationQuantity, decimal? utilization, decimal? operationCount, decimal? scrapPercent,
            decimal? timeEfficiency, int? timePerQuantity)
        {
            // A null time counts as 0.
            decimal h = handling ?? 0, r = run ?? 0, t = teardown ?? 0;
            // The comparison is case-sensitive, so any unmatched value, such as "s", gets the full
            // sum. For "P", handling 8, teardown 3 and run 5 give 8.
            decimal baseMinutes = sumType switch
            {
                "N" or "E" => r,
                "P" => h > t && h > r ? h : t > h && t > r ? t : r,
                _ => h + t + r
            };
            // A null quantityPer divides by 1, so the factor equals the quantity; only an
            // explicit 0 gives a factor of 1. Example: quantity 50 with quantityPer 10 gives
            // 5.
            decimal factor = quantityPer == 0 ? 1m : operationQuantity / (quantityPer ?? 1m);
            decimal utilizationUsed = (utilization ?? 0) == 0 ? 1m : utilization!.Value;
            decimal countUsed = (operationCount ?? 0) == 0 ? 1m : operationCount!.Value;
            decimal scrapFactor = 1m + (scrapPercent ?? 0) / 100m;
            decimal efficiencyFactor = (timeEfficiency ?? 0) == 0 ? 1m : 100m / timeEfficiency!.Value;
            decimal perQuantity = timePerQuantity is not { } pq || pq == 0 ? 1m : pq;
            // Setup is added after scaling but before the time-per-quantity multiplier. Example:
            // sum type S, handling 2, run 3, teardown 1 gives base 6; quantity 50 over quantityPer
            // 10 gives 5; count 2 and scrap 10% give 6 × 5 × 2 × 1.1 = 66; setup 4 gives 70; a
            // null timePerQuantity leaves 70.
            return (baseMinutes * factor / utilizationUsed * countUsed * scrapFactor * efficiencyFactor + (setup ?? 0)) * perQuantity;
        }

        /// <summary>
        /// The guard reads run before the transaction starts. The DTO's PosId, SortId and audit
        /// fields are replaced, and the saved row is returned re-read.
        /// </summary>
        public async Task<WorkOrderRoutingDto?> CreateAsync(WorkOrderRoutingDto dto, string currentUser)
        {
            // Validation runs on the mapped domain object before any database read.
            WorkOrderRoutingMapper.FromDtoToDomain(dto).Validate();
            await EnsurePositionChangeableAsync(dto.DocEntry, dto.LineNumber);
            await EnsureResourceExistsAsync(dto.ResourceId);
            await EnsureOperationCodeExistsAsync(dto.OperationCode);

            // SERIALIZABLE, not READ COMMITTED: two concurrent creates must never read the same
            // MAX(PosId) and then collide at INSERT.
            IDbContextTransaction? transaction = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(global::System.Data.IsolationLevel.Serializable)
                : null;

            try
            {
                // The maximum reads for PosId, SortId and row number all run inside the
                // transaction when there is one.
                int newPosId = await NextPosIdAsync(dto.DocEntry, dto.LineNumber);
                // One timestamp serves as both the created and the modified time.
                DateTime now = DateTime.Now;
                WorkOrderRoutingDB db = WorkOrderRoutingMapper.FromDtoToDb(dto);
                db.PosId = newPosId;
                db.SortId = await NextSortIdAsync(dto.DocEntry, dto.LineNumber);
                // The legacy barcode number comes from the number counter, never from the row id.
                db.Number = await WorkOrderLineBarcode.NextRoutingAsync(beasContext);
                // Reuses the structure info of an existing row of the position, or builds it when
                // none has one.
                db.StructureInfo = await PositionStructureInfoAsync(dto.DocEntry, dto.LineNumber);
                db.RowNumber = await NextRowNumberAsync(dto.DocEntry, dto.LineNumber);
                db.CreatedTimestamp = now;
                db.CreatedUser = currentUser;
                db.ModifiedTimestamp = now;
                db.ModifiedUser = currentUser;

                beasContext.WorkOrderRoutings.Add(db);
                await beasContext.SaveChangesAsync();

                // Non-relational providers have no transaction here, so this save stands alone.
                if (transaction != null)
                {
                    await transaction.CommitAsync();
                }

                // The row is re-read after the commit.
                return await GetByKeyAsync(dto.DocEntry, dto.LineNumber, newPosId);
            }
            finally
            {
                // Disposing a transaction that was not committed rolls it back, so a failed save
                // or number draw leaves nothing behind.
                if (transaction != null)
                {
                    await transaction.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// The key comes from the parameters, not from the DTO. A posId of 0 is rejected before any
        /// validation or database read.
        /// </summary>
        public async Task<WorkOrderRoutingDto> UpdateAsync(int docEntry, int lineNumber, int posId, WorkOrderRoutingDto dto, string currentUser)
        {
            if (posId == 0)
            {
                throw FieldValidationException.Required("PosId");
            }

            WorkOrderRoutingMapper.FromDtoToDomain(dto).Validate();
            await EnsurePositionChangeableAsync(docEntry, lineNumber);
            await EnsureResourceExistsAsync(dto.ResourceId);
            await EnsureOperationCodeExistsAsync(dto.OperationCode);

            // The row is loaded tracked, so the change tracker can compare original and new values
            // after the DTO is applied.
            WorkOrderRoutingDB? db = await beasContext.WorkOrderRoutings
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId);

            if (db == null)
            {
                throw new EntityNotFoundException("WORK_ORDER_OPERATION", [docEntry, lineNumber, posId]);
            }

            // Both flags are captured before the DTO overwrites them, so the transitions below are
            // detected.
            bool wasActive = !IsInactive(db.Active);
            bool wasClosed = db.Closed;

            WorkOrderRoutingMapper.ApplyDtoToDb(dto, db);

            if (wasClosed)
            {
                // Checked against the change tracker's original values, so it must run after
                // ApplyDtoToDb and before the audit fields are set.
                EnsureOnlyClosedChanged(db, docEntry, lineNumber, posId);
            }

            DateTime now = DateTime.Now;
            db.ModifiedTimestamp = now;
            db.ModifiedUser = currentUser;

            // A row saved as inactive drops its whole schedule.
            if (wasActive && IsInactive(db.Active))
            {
                // Only on the change from active to inactive; saving an already inactive row
                // leaves its dates alone.
                ClearSchedule(db);
            }

            // Closing an operation closes its linked material rows too.
            if (!wasClosed && db.Closed)
            {
                // A close date and user sent in the DTO are kept; only missing ones are filled in.
                db.CloseDate ??= now;
                db.CloseFrom ??= currentUser;
                // The reservations are deleted at once, while the material flags are written by
                // the save below.
                await CloseLinkedMaterialsAsync(docEntry, lineNumber, posId, currentUser);
            }

            await beasContext.SaveChangesAsync();
            // Returns the row as re-read after saving.
            return await GetByKeyAsync(docEntry, lineNumber, posId);
        }

        // A closed operation may be re-saved, but only the closed trio may actually differ from what is stored.
        // Trailing blanks are ignored.
        private void EnsureOnlyClosedChanged(WorkOrderRoutingDB db, int docEntry, int lineNumber, int posId)
        {
            // Only modified properties count, and text differing only by trailing blanks is
            // treated as unchanged. For example, "AB  " saved over "AB" is allowed.
            var changedFields = beasContext.Entry(db).Properties
                .Where(p => p.IsModified && !IsSameText(p.OriginalValue, p.CurrentValue))
                .Select(p => p.Metadata.Name)
                .Where(name => name != nameof(WorkOrderRoutingDB.Closed)
                    && name != nameof(WorkOrderRoutingDB.CloseDate)
                    && name != nameof(WorkOrderRoutingDB.CloseFrom))
                .ToList();

            if (changedFields.Count > 0)
            {
                throw new InvalidOperationException(
                    $"Work order operation {docEntry}/{lineNumber}/{posId} is closed; only the closed flag can be changed. Rejected: {string.Join(", ", changedFields)}.");
            }
        }

        /// <summary>
        /// True only when both values are strings or null and match after trimming the end, so null
        /// equals "" and any changed non-string value counts as different.
        /// </summary>
        private static bool IsSameText(object? original, object? current)
        {
            return original is not string && original != null
                ? false
                : current is not string && current != null
                    ? false
                    : TrimmedText(original) == TrimmedText(current);
        }

        private static string TrimmedText(object? value) => (value as string)?.TrimEnd() ?? string.Empty;

        /// <summary>
        /// "N" in any case and with surrounding blanks means inactive; null or any other value
        /// means active.
        /// </summary>
        private static bool IsInactive(string? active) => string.Equals(active?.Trim(), "N", StringComparison.OrdinalIgnoreCase);

        // Every schedule date/time of the operation is dropped.
        private static void ClearSchedule(WorkOrderRoutingDB db)
        {
            db.TimeRecordingDate = null;
            db.StartDate = null;
            db.EndDate = null;
            db.TotalStartDate = null;
            db.TotalEndDate = null;
            db.WaitStartDate = null;
            db.WaitEndDate = null;
            db.TransferStartDate = null;
            db.TransferEndDate = null;
        }

        // The closing operation's open linked material rows close with it and their reservations are deleted.
        private async Task CloseLinkedMaterialsAsync(int docEntry, int lineNumber, int posId, string currentUser)
        {
            // Only open materials whose OperationId points at this operation are closed.
            List<WorkOrderMaterialDB> linked = await beasContext.WorkOrderMaterials.Where(x =>
                    x.DocEntry == docEntry && x.LineNumber == lineNumber && x.OperationId == posId && !x.Closed)
                .ToListAsync();

            // With no open linked materials, no reservations are deleted either.
            if (linked.Count == 0)
            {
                return;
            }

            // The reservation keys BaseLineNum2 on the material row's bom-line id.
            List<int> bomLineIds = linked.Select(x => x.BomLineId).ToList();

            // ExecuteDeleteAsync runs directly on the database and does not wait for
            // SaveChangesAsync.
            await beasContext.Reservations
                .Where(x => x.BaseType == ReservationWorkOrderBaseType && x.BaseDocEntry == docEntry && x.BaseLineNum == lineNumber
                            && x.BaseLineNum2 != null && bomLineIds.Contains(x.BaseLineNum2.Value))
                .ExecuteDeleteAsync();

            DateTime now = DateTime.Now;

            // The rows are tracked, so these flags persist only when the caller saves.
            foreach (WorkOrderMaterialDB line in linked)
            {
                line.Closed = true;
                line.ModifiedTimestamp = now;
                line.ModifiedUser = currentUser;
            }
        }

        /// <summary>
        /// The row must exist, then pass the deletability checks. Only after that are the materials
        /// and slave operations loaded, tracked, for unlinking.
        /// </summary>
        public async Task DeleteAsync(int docEntry, int lineNumber, int posId, string currentUser)
        {
            WorkOrderRoutingDB? db = await beasContext.WorkOrderRoutings
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId);

            if (db == null)
            {
                throw new EntityNotFoundException("WORK_ORDER_OPERATION", [docEntry, lineNumber, posId]);
            }

            // Also re-checks that the position is open and changeable.
            await EnsureDeletableAsync(docEntry, lineNumber, posId);

            List<WorkOrderMaterialDB> linkedMaterials = await beasContext.WorkOrderMaterials
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.OperationId == posId)
                .ToListAsync();
            List<WorkOrderRoutingDB> slaveOperations = await beasContext.WorkOrderRoutings
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.SlaveOpBelongsToMaster == posId)
                .ToListAsync();

            // Unlike CreateAsync, this does not check IsRelational before opening the transaction.
            IDbContextTransaction transaction = await beasContext.Database.BeginTransactionAsync();
            try
            {
                // The operation's pool, resource allocation, planning and tool rows are removed with it.
                await beasContext.WorkOrderPools
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId)
                    .ExecuteDeleteAsync();

                await beasContext.ResourceAllocations
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PositionId == posId)
                    .ExecuteDeleteAsync();

                await beasContext.WorkOrderPlannings
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId)
                    .ExecuteDeleteAsync();

                await beasContext.WorkOrderRoutingTools
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId)
                    .ExecuteDeleteAsync();

                // Linked materials are kept and only lose their operation link.
                foreach (WorkOrderMaterialDB material in linkedMaterials)
                {
                    material.OperationId = null;
                    material.ModifiedTimestamp = DateTime.Now;
                    material.ModifiedUser = currentUser;
                }

                // Operations assigned to this one as master lose that link but remain.
                foreach (WorkOrderRoutingDB operation in slaveOperations)
                {
                    operation.SlaveOpBelongsToMaster = null;
                    operation.ModifiedTimestamp = DateTime.Now;
                    operation.ModifiedUser = currentUser;
                }

                beasContext.WorkOrderRoutings.Remove(db);

                // The tracked unlinks and the removal are saved in the same transaction as the
                // direct deletes above.
                await beasContext.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            finally
            {
                // A failure before the commit rolls back the direct deletes as well.
                await transaction.DisposeAsync();
            }
        }

        /// <summary>
        /// PosId is not changed. Rows ordered by SortId, then PosId, get SortId 1, 2, 3… and
        /// PositionText "10", "20", "30"….
        /// </summary>
        public async Task RenumberAsync(int docEntry, int lineNumber, string currentUser)
        {
            await EnsurePositionChangeableAsync(docEntry, lineNumber);

            List<WorkOrderRoutingDB> routings = await beasContext.WorkOrderRoutings
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .OrderBy(x => x.SortId)
                .ThenBy(x => x.PosId)
                .ToListAsync();

            DateTime now = DateTime.Now;
            // Counts sort positions, not PosIds.
            int posId = 1;

            foreach (WorkOrderRoutingDB routing in routings)
            {
                routing.SortId = posId;
                routing.PositionText = (posId * DefaultPosIdStep).ToString();
                routing.ModifiedTimestamp = now;
                routing.ModifiedUser = currentUser;
                posId++;
            }

            await beasContext.SaveChangesAsync();
        }

        // The operations of a closed or non-changeable position are read-only.
        private async Task EnsurePositionChangeableAsync(int docEntry, int lineNumber)
        {
            var position = await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .Select(x => new { x.Closed, x.CanModifyWo })
                .FirstOrDefaultAsync();

            if (position == null)
            {
                throw new EntityNotFoundException("WORK_ORDER_POSITION", [docEntry, lineNumber]);
            }

            if (position.Closed)
            {
                throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is closed and cannot be changed.");
            }

            // Only 0 blocks changes; any other value allows them.
            if (position.CanModifyWo == 0)
            {
                throw new InvalidOperationException($"Work order position {docEntry}/{lineNumber} is not changeable.");
            }
        }

        // A closed operation cannot be deleted, nor one that registrations, time receipts, quality
        // orders or purchase orders still refer to.
        private async Task EnsureDeletableAsync(int docEntry, int lineNumber, int posId)
        {
            // An operation of a closed or unchangeable position is never deletable either.
            await EnsurePositionChangeableAsync(docEntry, lineNumber);

            if (await beasContext.WorkOrderRoutings.AsNoTracking()
                .AnyAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId && x.Closed))
            {
                throw new InvalidOperationException(
                    $"Work order operation {docEntry}/{lineNumber}/{posId} is closed and cannot be deleted.");
            }

            if (await beasContext.WorkOrderTimeReceipts.AsNoTracking()
                .AnyAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.PosId == posId))
            {
                throw new EntityInUseException("WORK_ORDER_OPERATION", [docEntry, lineNumber, posId], ["OPERATION_REGISTRATION"]);
            }

            if (await beasContext.ProductionTimes.AsNoTracking()
                .AnyAsync(x => x.BelnrId == docEntry && x.BelposId == lineNumber && x.PosId == posId))
            {
                throw new EntityInUseException("WORK_ORDER_OPERATION", [docEntry, lineNumber, posId], ["TIME_RECEIPT"]);
            }

            if (await beasContext.QcOrders.AsNoTracking()
                .AnyAsync(x => x.ProductionDocEntry == docEntry && x.ProductionPositionId == lineNumber && x.ProductionPosId == posId))
            {
                throw new EntityInUseException("WORK_ORDER_OPERATION", [docEntry, lineNumber, posId], ["QC_ORDER"]);
            }

            // Only purchase lines with a negative WoProduceQuantity block the delete.
            if (await beasContext.PurchaseOrderLines.AsNoTracking()
                .AnyAsync(x => x.WoId == docEntry && x.WoPosId == lineNumber && x.WoOperationId == posId && x.WoProduceQuantity < 0))
            {
                throw new EntityInUseException("WORK_ORDER_OPERATION", [docEntry, lineNumber, posId], ["PURCHASE_ORDER"]);
            }
        }

        private async Task EnsureResourceExistsAsync(string? resourceId)
        {
            // A null or blank code means no resource and passes without a lookup.
            string code = (resourceId ?? string.Empty).Trim();

            if (code.Length == 0)
            {
                return;
            }

            if (!await beasContext.Resources.AsNoTracking().AnyAsync(x => x.Code == code))
            {
                throw new ArgumentException($"Resource '{code}' does not exist.");
            }
        }

        private async Task EnsureOperationCodeExistsAsync(string? operationCode)
        {
            // A null or blank code passes without a lookup.
            string code = (operationCode ?? string.Empty).Trim();

            if (code.Length == 0)
            {
                return;
            }

            if (!await beasContext.Operations.AsNoTracking().AnyAsync(x => x.Code == code))
            {
                throw new ArgumentException($"Operation code '{code}' does not exist.");
            }
        }

        /// <summary>
        /// Uses the current maximum and never fills gaps: with PosIds 10 and 30 the next is 40;
        /// with none it is 10.
        /// </summary>
        private async Task<int> NextPosIdAsync(int docEntry, int lineNumber)
        {
            int? current = await beasContext.WorkOrderRoutings.AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .MaxAsync(x => (int?)x.PosId);

            return (current ?? 0) + DefaultPosIdStep;
        }

        /// <summary>
        /// Rows with a null SortId are ignored; with no numbered rows the result is 1.
        /// </summary>
        private async Task<int> NextSortIdAsync(int docEntry, int lineNumber)
        {
            int? current = await beasContext.WorkOrderRoutings.AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .MaxAsync(x => x.SortId);

            return (current ?? 0) + 1;
        }

        private async Task<string> PositionStructureInfoAsync(int docEntry, int lineNumber)
        {
            string? structureInfo = await beasContext.WorkOrderRoutings.AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.StructureInfo != null)
                .Select(x => x.StructureInfo)
                .FirstOrDefaultAsync();

            return structureInfo ?? $"{docEntry}.{lineNumber}.{lineNumber}.";
        }

        /// <summary>
        /// With no rows or only null row numbers the first row gets 1.
        /// </summary>
        private async Task<int> NextRowNumberAsync(int docEntry, int lineNumber)
        {
            int? current = await beasContext.WorkOrderRoutings.AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .MaxAsync(x => x.RowNumber);

            return (current ?? 0) + 1;
        }
    }
}
