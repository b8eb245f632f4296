/*
 * Merges a work order's PM group starting from its sequence "A" position. It loads the parent
 * position and the work order, fills in item and schedule data, and runs an explosion. Then,
 * inside one database transaction, it applies an atomic projection, marks the parent exploded,
 * deletes the replaced group lines and builds an MES document with material, activity and capacity
 * positions. The explosion result drives those later steps: its valid position IDs choose the
 * lines to delete and the activity masters to load, its raw materials become serial-allocated
 * lines, and its capacity requirements become resource lines. Doc entries written along the way
 * are collected so that, on failure, the transaction is rolled back and the matching MES rows are
 * deleted before the exception is rethrown.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using BeasBusiness.Models;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.WorkOrders.Explosion;
using BeasBusiness.Services.Repositories.Entities;
using System.Diagnostics;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {

        /// <summary>
        /// Returns a fixed success message or throws. Every failure is logged and rethrown by the
        /// catch block, so callers receive the original exception. docEntry and lineNumber identify
        /// the parent position. lineNumber is also the divisor for assigned hours and the suffix of
        /// the MES document ID that cleanup looks for.
        /// </summary>
        private async Task<string> ExecuteMergeOperations(int docEntry, int lineNumber, string currentUser, CancellationToken ct)
        {
            // Started first so the final log can split elapsed time into the span around
            // ApplyAtomicProjectionInDatabase and everything else.
            var stopwatch = Stopwatch.StartNew();
            // Holds doc entries that may have persisted rows; the catch block attempts cleanup
            // only when this list is non-empty.
            var createdPersistentDocuments = new List<int>();
            // Captured once so every activity and capacity line built in this call shares the same
            // document time.
            var executionTime = DateTime.UtcNow;
            BeasBusiness.Others.WorkOrders.Explosion.ExplosionResult? explosionResult = null;
            long totalMs = 0;
            // Stays null until the transaction opens, so failures in the validation and explosion
            // steps have nothing to roll back; the null-conditional Rollback in the catch block
            // relies on this.
            IDbContextTransaction? atomicTransaction = null;
            long atomicStart = 0;
            long atomicEnd = 0;

            try
            {
                // 1. Obtenemos directamente el padre de la línea
                var parentPosition = await _db.WorkOrderPositionDB
                    .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber, ct);
                    
                _logger.LogInformation("Inició la validación y preparación en el servidor...");
                
                // A missing parent throws before anything is written; the catch block then finds
                // no documents to clean and just rethrows.
                if (parentPosition == null)
                {
                    throw new Exception($"No se encontró la posición principal con el DocEntry {docEntry} y LineNumber {lineNumber}.");
                }

                // Validación de secuencia: Evita que queden cabos sueltos
                if (parentPosition.Sequence != "A")
                {
                    throw new Exception($"Solo se pueden ejecutar fusiones desde la secuencia 'A'. La línea actual tiene secuencia '{parentPosition.Sequence}'.");
                }

                var workOrder = await _db.WorkOrderDB
                    .FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct);

                // The work order supplies the planning date and order type used by every later
                // step, so its absence stops the merge before any write.
                if (workOrder == null)
                {
                    throw new Exception($"No se encontró la orden de trabajo con el DocEntry {docEntry}.");
                }

                // 2. Obtenemos todas las posiciones (líneas) que pertenecen a este grupo PM
                var groupPositions = await _db.WorkOrderPositionDB
                    .Where(x => x.DocEntry == docEntry && x.PmCode == parentPosition.PmCode)
                    .ToListAsync(ct);

                // ==========================================================
                // 3. ENRIQUECIMIENTO DE DATOS (Búsqueda de Items en SAP)
                // ==========================================================
                var buildOfMaterials = await _db.BuildOfMaterialsDescriptionDB
                    .Where(x => x.Code == parentPosition.PmCode)
                    .FirstOrDefaultAsync(ct);

                // BOM values are applied first and are overwritten below when an order-type
                // default item is found, so the order-type lookup takes precedence.
                if (buildOfMaterials != null)
                {
                    parentPosition.ItemCode = buildOfMaterials.ItemCode;
                    parentPosition.ItemName = buildOfMaterials.ItemName;
                }

                // Only rows flagged "X" in ReqOperation count, and the most recently updated one
                // wins when several match.
                var orderTypePositions = await _db.PositionOfOrderTypesDB
                    .Where(x => x.PositionCode == parentPosition.PositionCode && x.ReqOperation == "X")
                    .OrderByDescending(i => i.UpdateDate)
                    .FirstOrDefaultAsync(ct);

                if (orderTypePositions != null)
                {
                    var getItemDates = await _DapperService.Query<ItemPositionDt1>(
                        ItemSqlQuery.GetDefaultItemByPositionIdQuery(orderTypePositions.PositionId, workOrder.OrderType));

                    // A null query result leaves whatever the BOM step set, or the original
                    // values, in place.
                    if (getItemDates != null)
                    {
                        parentPosition.ItemCode = getItemDates.ItemCode;
                        parentPosition.ItemName = getItemDates.ItemName;
                    }
                }
                
                parentPosition.ReqDate = workOrder.PmPlanningDate;
                // Start and end are the planning date plus the position's time-of-day offsets. For
                // example, a planning date at midnight with StartTime 08:30 and EndTime 10:00
                // yields 08:30 and 10:00 on that day. The Value accesses require the planning date
                // and both times to be set.
                parentPosition.StartDate = workOrder.PmPlanningDate.Value.Add(parentPosition.StartTime.Value);
                parentPosition.EndDate = workOrder.PmPlanningDate.Value.Add(parentPosition.EndTime.Value);

                // This save runs before the transaction opens, so the enriched item and dates stay
                // persisted even if the later transaction is rolled back.
                await _db.SaveChangesAsync(ct);

                // ==========================================================
                // 4. MOTOR DE EXPLOSIÓN SAP HANA
                // ==========================================================
                var explosionService = new ExplosionService(_DapperService);
                // The explosion works on the enriched parent and runs before the transaction, so a
                // failure here leaves only the enrichment saved above.
                explosionResult = await explosionService.ExecuteExplosionAsync(parentPosition, workOrder);

                if (!explosionResult.IsSuccess)
                    throw new Exception($"Fallo en Explosión SAP: {explosionResult.ErrorMessage}");
                
                // ==========================================================
                // 5. ATOMIC PROJECTION
                // ==========================================================
                atomicStart = stopwatch.ElapsedMilliseconds;
                // Everything from here to Commit shares this transaction; saves inside it are not
                // final until Commit.
                atomicTransaction = await _db.Database.BeginTransactionAsync(ct);

                _logger.LogInformation("Phase 1: Ejecutando proyección atómica En la MES...");
                
                // The returned doc entries are tracked so the catch block can delete their MES
                // rows if a later step fails.
                var atomicDocEntries = await ApplyAtomicProjectionInDatabase(parentPosition, workOrder, explosionResult, groupPositions, currentUser);
                createdPersistentDocuments.AddRange(atomicDocEntries);
                
                // atomicEnd minus atomicStart measures only the projection call and is reported as
                // HOST time in the final log.
                atomicEnd = stopwatch.ElapsedMilliseconds;

                // 1. Actualizamos la posición padre para indicar que se explosionó
                parentPosition.Exploded = "X";
                // These parent changes are only tracked here; they reach the database at the next
                // SaveChangesAsync inside the transaction.
                parentPosition.UpdateDate = DateTime.UtcNow;
                parentPosition.UpdateTime = DateTime.Now.TimeOfDay;
                parentPosition.UpdateUser = currentUser;
                parentPosition.ReqDate = workOrder.PmPlanningDate;
                
                _db.WorkOrderPositionDB.Update(parentPosition); // HOST WRITE - syncs local source of truth
                
                // Eliminamos las líneas de la posición anterior que no sean la posición padre
                var linesToRemove = groupPositions
                    .Where(x => explosionResult.ValidPositionIds.Contains(x.PositionCode));
                
                // Deletion is queued, not executed; the removed rows are written with the next
                // save, inside the transaction.
                _db.WorkOrderPositionDB.RemoveRange(linesToRemove); // HOST WRITE - removes replaced local lines
                
                // Proyección a SAP MES - explosión y proyección son parte del mismo evento
                if (explosionResult.TotalValidRows > 0 || explosionResult.ValidCapacityRequirements.Count > 0)
                {
                    // The MES projection is built only when the explosion produced valid rows or
                    // capacity requirements; otherwise only the parent update and line removals
                    // are saved.
                    _logger.LogInformation("Generando explosión de SAP MES...");
                    
                    // Maps the order type to an order-entry tag: "PM" gives "Comp", "PP" gives
                    // "Soll", and any other type gives an empty string. Every generated position
                    // carries this value.
                    var orderEntry = workOrder.OrderType switch { "PM" => "Comp", "PP" => "Soll", _ => "" };
                    // For example, DocEntry 512 and LineNumber 3 give "512-3". The catch block
                    // rebuilds the same ID from lineNumber to find these rows.
                    var mesDocumentId = $"{workOrder.DocEntry}-{parentPosition.LineNumber}";
                    
                    // Crear documento MES para la proyección (proyector-owned)
                    var mesDoc = new BeasBusiness.Models.StorageContainers.MesDocumentDb
                    {
                        DocEntry = workOrder.DocEntry,
                        DocumentId = mesDocumentId,
                        SourceType = "WorkOrderExplosion",
                        CreatedAt = DateTime.UtcNow
                    };
                    _db.MesDocumentsDB.Add(mesDoc);
                    // Saved straight away so the document row exists before its positions are
                    // added; it is still inside the transaction.
                    await _db.SaveChangesAsync(ct);
                    // Records the DocEntry so the catch block can delete MES rows. Cleanup removes
                    // the MES document and positions with this DocEntry and this DocumentId.
                    createdPersistentDocuments.Add(workOrder.DocEntry);

                    // Merges the explosion's valid position IDs with the raw-material keys into
                    // one set; the HashSet drops duplicates so each code is queried once.
                    var validPositionIds = new HashSet<string>(explosionResult.ValidPositionIds);
                    if (explosionResult.RawMaterials != null)
                        foreach (var kvp in explosionResult.RawMaterials)
                            validPositionIds.Add(kvp.Key);

                    // Loads activity masters for those codes, restricted to the work order's order
                    // type, newest update first; each row becomes one activity line below.
                    var validPositions = await _db.PositionOfOrderTypesDB
                        .Where(x => validPositionIds.Contains(x.PositionCode) && x.OrderType == workOrder.OrderType)
                        .OrderByDescending(i => i.UpdateDate)
                        .ToListAsync(ct);

                    // All material, activity and capacity lines are gathered here and added with a
                    // single AddRange.
                    var generatedPositions = new List<MesDocumentPositionDb>();

                    // 5a. Load used-quantity ledger
                    if (explosionResult.RawMaterials != null)
                    {
                        // Ledger of quantity already taken per serial. It is updated after every
                        // pick so later raw materials see what earlier ones consumed.
                        var usedRawMaterialQtyBySerial = await BuildUsedQtyLedger(explosionResult);
                        // Serials scanned for the parent position, keyed by item ID; an item found
                        // here bypasses the resolver.
                        var scannedSerialsForNormalFlow = await BuildScannedSerialsForNormalFlow(
                            explosionResult,
                            parentPosition.PositionCode,
                            ct);
                        // Sequence counter stepped by 10 per material line and formatted to three
                        // digits, so the first line gets "010" and the second "020".
                        int seq = 0;

                        foreach (var kvp in explosionResult.RawMaterials)
                        {
                            var lineKey = kvp.Key;
                            var parent = kvp.Value;

                            (string serial, decimal qty) chosen;

                            // Scanned serials take priority over the explosion's serial
                            // allocations for the same item.
                            if (scannedSerialsForNormalFlow.TryGetValue(parent.ItemId, out var scannedSerials))
                            {
                                chosen = BuildScannedSerialAllocation(parent, scannedSerials, usedRawMaterialQtyBySerial);
                            }
                            else
                            {
                                // Each candidate pairs an allocated serial with its pick quantity,
                                // and carries that same quantity again as the original amount.
                                var candidates = explosionResult.RawMaterialSerialAllocations
                                    .Where(a => a.ItemId == parent.ItemId)
                                    .Select(a => (a.Serial, a.QuantityToPick, OriginalQty: a.QuantityToPick))
                                    .ToList();

                                // The resolver runs with simulation off and no database or
                                // warehouse, and picks from the candidates against the current
                                // ledger.
                                chosen = BeasBusiness.Others.WorkOrders.Explosion.RandomLotMapResolver.PickSerialLs(
                                    candidates, usedRawMaterialQtyBySerial,
                                    simulateRandomLotMaps: false, databaseName: null, warehouseCode: null);
                            }

                            // A blank serial leaves the ledger untouched. Otherwise the chosen
                            // quantity is added; for example, serial S1 at 4 with a pick of 6
                            // becomes 10.
                            if (!string.IsNullOrWhiteSpace(chosen.serial))
                            {
                                usedRawMaterialQtyBySerial[chosen.serial] =
                                    usedRawMaterialQtyBySerial.GetValueOrDefault(chosen.serial, 0m) + chosen.qty;
                            }

                            seq += 10;
                            // Only the first line of each raw-material entry shapes the generated
                            // position.
                            var line = parent.Lines[0];
                            // A leaf line has a positive required quantity and a level above zero,
                            // and takes the picked quantity and serial. Any other line keeps
                            // RequiredQuantity and an empty serial.
                            var isLeaf = line.RequiredQuantity > 0 && line.Level > 0;

                            // Unit falls back to "EA" when blank. Warehouse falls back to the
                            // parent's warehouse and then to "BAJOINV".
                            generatedPositions.Add(new MesDocumentPositionDb
                            {
                                DocEntry = workOrder.DocEntry,
                                DocumentId = mesDocumentId,
                                PositionIndex = parent.PositionCode,
                                SourcePositionKey = lineKey,
                                ItemCode = line.ComponentCode,
                                ItemName = line.ItemName,
                                Quantity = isLeaf ? chosen.qty : line.RequiredQuantity,
                                Unit = string.IsNullOrWhiteSpace(line.BaseUnit) ? "EA" : line.BaseUnit,
                                WarehouseCode = string.IsNullOrWhiteSpace(line.Warehouse)
                                    ? (string.IsNullOrWhiteSpace(parent.Warehouse) ? "BAJOINV" : parent.Warehouse)
                                    : line.Warehouse,
                                Serial = isLeaf ? (chosen.serial ?? "") : "",
                                BatchCode = "",
                                Sequence = seq.ToString("D3"),
                                ReqOperation = "X",
                                Description = line.ResourceCode ?? "",
                                OperationDescription = parent.ScheduledAreaDescription ?? "",
                                DocumentDate = workOrder.PmPlanningDate ?? DateTime.Now,
                                DocumentTime = TimeOnly.FromDateTime(DateTime.Now),
                                OrderType = workOrder.OrderType,
                                OrderEntry = orderEntry
                            });
                        }
                    }

                    // 5b. Posiciones de actividad
                    foreach (var vp in validPositions)
                    {
                        // Minutes are converted to hours, so 90 human minutes give 1.5; a null
                        // value counts as zero.
                        var hrTotal = (double)(vp.HumanMinutes ?? 0) / 60.0;
                        var mcTotal = (double)(vp.MachineMinutes ?? 0) / 60.0;
                        // Assigned hours divide the total by lineNumber, floored at 1. With 1.5
                        // hours and lineNumber 3, each assigned part is 0.5.
                        var hrPart = hrTotal / Math.Max(lineNumber, 1);
                        var mcPart = mcTotal / Math.Max(lineNumber, 1);
                        // The area is resolved from the master's area ID together with its
                        // position code, and is stored on the activity line.
                        var assignedAreaId = ResolveLocalAssignedAreaId(vp.AreaId, vp.PositionCode);

                        // Activity lines carry zero quantity and no warehouse or serial; their
                        // sequence and ReqOperation come from the master row.
                        generatedPositions.Add(new MesDocumentPositionDb
                        {
                            DocEntry = workOrder.DocEntry,
                            DocumentId = mesDocumentId,
                            PositionIndex = vp.PositionId,
                            SourcePositionKey = vp.PositionCode,
                            ItemCode = vp.PositionCode,
                            ItemName = vp.PositionName,
                            Quantity = 0,
                            Unit = vp.BaseUnit,
                            ItemType = vp.Type,               // human / machine
                            AreaId = assignedAreaId,          // Area ID from PositionOfOrderTypes (local production area for packaging lines)
                            ExecutionRule = vp.ExecutionRule,
                            ExecutionFactor = vp.ExecutionFactor,
                            HumanTimeHours = hrTotal,
                            AssignedHumanTimeHours = hrPart,
                            MachineTimeHours = mcTotal,
                            AssignedMachineTimeHours = mcPart,
                            WarehouseCode = "",
                            Serial = "",
                            BatchCode = "",
                            Sequence = vp.Sequence,
                            ReqOperation = vp.ReqOperation,
                            Description = vp.PositionName, // Actividad = PositionName del maestro
                            DocumentDate = workOrder.PmPlanningDate ?? executionTime,
                            DocumentTime = TimeOnly.FromDateTime(executionTime),
                            OrderType = workOrder.OrderType,
                            OrderEntry = orderEntry
                        });
                    }

                    // 5c. Requerimientos de capacidad
                    if (explosionResult.ValidCapacityRequirements.Count > 0)
                    {
                        // All capacity keys are sent in one resource query rather than one query
                        // per requirement.
                        var resources = explosionResult.ValidCapacityRequirements.Select(x => new ResourcePositionDt { ResourceType = x.Key }).ToList();
                        var getResourceIds = await _DapperService.Query<ResourcePositionDt>(ResourceSqlQuery.GetByResourceCodeQuery(resources));

                        foreach (var capacity in explosionResult.ValidCapacityRequirements)
                        {
                            // The duration is divided by 60 before the cast to double, then by
                            // lineNumber floored at 1. The result fills both human-time fields.
                            var hrPart = (double)(capacity.TotalDuration / 60) / Math.Max(lineNumber, 1);
                            var resource = getResourceIds.FirstOrDefault(x => x.ResourceType == capacity.Key);
                            // A capacity whose key has no matching resource row produces no line.
                            if (resource == null) continue;
                            // Position type, description and position index are all derived from
                            // the capacity key alone.
                            var (positionType, description) = ActivityLineResolver.GetCapacityLineIdentity(capacity.Key);
                            var positionIndex = ActivityLineResolver.BuildCapacityPositionIndex(capacity.Key);
                            var assignedAreaId = ResolveLocalAssignedAreaId(resource.AreaId, resource.ResourceCode);

                            // ASSEMBLY and PACKAGE keys get sequence "A" and every other key gets
                            // "B"; those two prefixes and REWORK are marked editable. The editable
                            // item code falls back to the resource name when the resource code is
                            // blank.
                            generatedPositions.Add(new MesDocumentPositionDb
                            {
                                DocEntry = workOrder.DocEntry,
                                DocumentId = mesDocumentId,
                                PositionIndex = positionIndex,
                                SourcePositionKey = capacity.Key,
                                ItemCode = resource.ResourceCode ?? "",
                                EditableItemCode = string.IsNullOrWhiteSpace(resource.ResourceCode) ? resource.Resource : resource.ResourceCode,
                                ItemName = resource.Resource,
                                Quantity = 0,
                                Unit = "",
                                ItemType = positionType,
                                EditableItemType = positionType,
                                AreaId = assignedAreaId,          // Area ID from resource master (local production area for packaging lines)
                                DefaultAreaId = assignedAreaId,
                                HumanTimeHours = hrPart,
                                AssignedHumanTimeHours = hrPart,
                                MachineTimeHours = 0,
                                AssignedMachineTimeHours = 0,
                                WarehouseCode = "",
                                Serial = "",
                                BatchCode = "",
                                EditableSerial = "",
                                Sequence = (capacity.Key.StartsWith("ASSEMBLY") || capacity.Key.StartsWith("PACKAGE")) ? "A" : "B",
                                ReqOperation = "X",
                                EditableReqOperation = "X",
                                Description = description,     // Descripción = Description de OPCH_VIEW; fallback = valor técnico
                                OperationDescription = description,
                                DocumentDate = workOrder.PmPlanningDate ?? executionTime,
                                DocumentTime = TimeOnly.FromDateTime(executionTime),
                                OrderType = workOrder.OrderType,
                                OrderEntry = orderEntry,
                                IsEditable = capacity.Key.StartsWith("ASSEMBLY") || capacity.Key.StartsWith("PACKAGE") || capacity.Key.StartsWith("REWORK")
                            });
                        }
                    }

                    // Queued together with the rest; the save that follows writes them inside the
                    // transaction.
                    _db.MesDocumentPositionsDB.AddRange(generatedPositions);
                    
                    // Update MesWorkOrderSummaryDb via private helper
                    await UpsertMesSummaryFromPositions(workOrder.DocEntry, parentPosition.LineNumber, parentPosition.PmCode);
                    
                    await _db.SaveChangesAsync(ct); // Atomic save for projector-owned rows; HOST preview refreshes on read via reconcile.
                }

                // When the projection branch was skipped, this save writes the parent update and
                // the line deletions; otherwise the earlier save has already written most changes.
                await _db.SaveChangesAsync(ct); // HOST local commit - local positions update persisted
                // Commit makes every save since BeginTransactionAsync permanent; if any earlier
                // step threw, this line is never reached.
                atomicTransaction.Commit(); // HOST local commit - closes atomic local write block

                stopwatch.Stop();
                totalMs = stopwatch.ElapsedMilliseconds;

                // PROJECTOR time is everything outside the atomic call, including validation and
                // explosion. For example, 1200 ms total with a 300 ms atomic span logs HOST 300
                // and PROJECTOR 900.
                _logger.LogInformation("Atomic phase complete. Total time: {Time}ms (HOST: {Host}ms, PROJECTOR: {Projector}ms)",
                    totalMs, atomicEnd - atomicStart, totalMs - (atomicEnd - atomicStart));
                
                return "Merge completado exitosamente";
            }
            catch (Exception ex)
            {
                // Logged before rollback, so the original failure is recorded even if rollback or
                // cleanup throws.
                _logger.LogError(ex, "Error en ExecuteMergeOperations. DocEntry: {DocEntry}, LineNumber: {LineNumber}", docEntry, lineNumber);
                // Rolls back only if the transaction was opened; earlier failures skip it.
                atomicTransaction?.Rollback();

                // Best-effort proyection cleanup only. The host cannot rewrite proyector-owned truth.
                if (createdPersistentDocuments.Count > 0)
                {
                    // Distinct prevents cleaning the same doc entry twice when both the atomic
                    // call and the MES document step added it.
                    var distinctDocEntries = createdPersistentDocuments.Distinct().ToList();
                    // Pending changes from the failed unit must not be flushed by the cleanup save.
                    _db.ChangeTracker.Clear();
                    _logger.LogWarning("Possible persistent state written before atomic rollback. DocEntries: {DocEntries}", string.Join(",", distinctDocEntries));

                    // Each doc entry is cleaned in its own try block, so one failure does not stop
                    // the others; failures are only logged.
                    foreach (var docToClean in distinctDocEntries)
                    {
                        try
                        {
                            // The document ID is rebuilt from the method's lineNumber, in the same
                            // "DocEntry-LineNumber" form used when the document was created.
                            var cleanupDocumentId = $"{docToClean}-{lineNumber}";
                            // Positions are queued for removal before their document; nothing is
                            // deleted until the save after the loop.
                            var orphanRows = await _db.MesDocumentPositionsDB.Where(x => x.DocEntry == docToClean && x.DocumentId == cleanupDocumentId).ToListAsync();
                            if (orphanRows.Count > 0) _db.MesDocumentPositionsDB.RemoveRange(orphanRows);

                            var orphanDoc = await _db.MesDocumentsDB.FirstOrDefaultAsync(x => x.DocEntry == docToClean && x.DocumentId == cleanupDocumentId);
                            if (orphanDoc != null) _db.MesDocumentsDB.Remove(orphanDoc);
                        }
                        catch(Exception cleanupEx)
                        {
                            _logger.LogWarning(cleanupEx, "Cleanup failed for DocEntry: {DocEntry}", docToClean);
                        }
                    }
                    // The deletions run as one save after the loop, outside the rolled-back
                    // transaction. If this save throws, that exception leaves the method instead
                    // of the original one.
                    await _db.SaveChangesAsync();
                }

                // Rethrows the original exception with its stack trace preserved.
                throw;
            }
        }
    }
}
