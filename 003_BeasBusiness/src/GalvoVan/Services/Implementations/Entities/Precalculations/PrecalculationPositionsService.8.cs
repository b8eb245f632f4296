/*
 * Reads and edits the positions held in a precalculation's structure lines, which are rows keyed
 * by precalculation id and BuchnrId. The read paths query without tracking, pick one line and
 * build a DTO, adding a routing number and description looked up in the schema, schema-roll,
 * coloration-number and routing tables. GetCurrentPositionAsync only chooses a line and passes it
 * to GetAsync. CreateAsync checks a requested position against the existing lines, inserts a
 * generated Roll line under the matching routing line, saves through the unit of work and returns
 * the change response. DeleteLinkedNodesAsync removes direct child rows in bulk, and
 * GetByLineIdAsync builds a fuller DTO with a price lock flag, master-data names, routing options
 * from the BOM and scale steps.
 */
using BeasBusiness.Context;
using BeasBusiness.Models;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories;
using BeasBusiness.Services.Repositories.CalculationSchemas;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
    public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
    {
        /// <summary>
        /// Takes the line of type 100 with the lowest BuchnrId as the current one. GetAsync then
        /// applies its own filter to that same line, so the result is null unless the line is also
        /// a Roll line with a PositionOverride.
        /// </summary>
        public async Task<PrecalculationPositionDto?> GetCurrentPositionAsync(
            int precalculationId,
            CancellationToken ct = default)
        {
            // BuchnrId is projected as int? so that FirstOrDefaultAsync gives null when no row
            // matches, rather than 0, which would look like a real id.
            var overrideFilter = beasContext.PrecalculationStructures
                       .AsNoTracking()
                       .Where(x =>
                           x.PrecalculationId == precalculationId &&
                           x.LineType == (short)100)
                       .OrderBy(x => x.BuchnrId)
                       .Select(x => (int?)x.BuchnrId);

            var autoAssigned = await overrideFilter.FirstOrDefaultAsync(ct);

            // When no line of type 100 exists, GetAsync is not called at all.
            return autoAssigned == null ? null : await GetAsync(precalculationId, autoAssigned.Value, ct);
        }

        /// <summary>
        /// Returns the Roll lines that have a position and lie in the same contiguous block as the
        /// given line, where the block is the run of rows, in BuchnrId order, whose Level is at
        /// least the line's Level.
        /// </summary>
        public async Task<List<PrecalculationRoutingPositionOption>?> GetRoutingPositionOptionsAsync(
            PrecalculationStructureDB line,
            CancellationToken ct = default)
        {
            // Every row of the precalculation is loaded in BuchnrId order, because the block is
            // found by walking neighbouring rows in memory.
            var allRows = await beasContext.PrecalculationStructures
                          .AsNoTracking()
                          .Where(x => x.PrecalculationId == line.PrecalculationId)
                          .OrderBy(x => x.BuchnrId)
                          .Select(x => new
                          {
                              x.BuchnrId,
                              x.Level,
                              x.LineType,
                              x.PositionOverride,
                              x.PositionText,
                              x.OperationCode,
                              x.Description
                          })
                          .ToListAsync(ct);

            var currentIndex = allRows.FindIndex(x => x.BuchnrId == line.BuchnrId);
            // The threshold Level comes from the line that was passed in, not from the reloaded
            // row.
            var level = line.Level;

            var start = currentIndex;

            // Moves back until the row before has a lower Level, which is the enclosing parent.
            // For example, with levels [1,2,3,2,1] and the current row at index 1 (Level 2), start
            // stays at 1.
            while (start > 0 && allRows[start - 1].Level >= level)
            {
                start--;
            }

            var end = currentIndex;

            // Moves forward the same way. In that example end moves through index 2 (Level 3) and
            // index 3 (Level 2), then stops before index 4 (Level 1), so the block covers indices
            // 1 to 3.
            while (end < allRows.Count - 1 && allRows[end + 1].Level >= level)
            {
                end++;
            }

            // Value is the override written as text. Label joins the non-blank parts with single
            // spaces, and the operation code is trimmed first. For example "P3", " 0100 " and a
            // null description give "P3 0100".
            var context = allRows
                          .Skip(start)
                          .Take(end - start + 1)
                          .Where(r => r.LineType == LineTypeConstants.Roll && r.PositionOverride != null)
                          .Select(r => new PrecalculationRoutingPositionOption
                          {
                              Value = r.PositionOverride.Value.ToString(),
                              Label = string.Join(" ",
                                      new[] { r.PositionText, r.OperationCode?.Trim(), r.Description }
                                              .Where(s => !string.IsNullOrWhiteSpace(s)))
                          })
                          .ToList();

            return context;
        }

        /// <summary>
        /// Returns null unless the row exists, is a Roll line and carries a PositionOverride.
        /// </summary>
        public async Task<PrecalculationPositionDto?> GetAsync(
            int precalculationId,
            int buchnrId,
            CancellationToken ct = default)
        {
            var query = beasContext.PrecalculationStructures
                                   .AsNoTracking()
                                   .Where(x =>
                                       x.PrecalculationId == precalculationId &&
                                       x.BuchnrId == buchnrId &&
                                       x.LineType == LineTypeConstants.Roll &&
                                       x.PositionOverride != null);

            var line = await query.FirstOrDefaultAsync(ct);
            if (line == null)
                return null;

            // Given that filter, the Roll branch is the one taken here. It looks up the schema
            // whose id equals the line's CalculationSchemaIdSource.
            var linkSchema = line.LineType switch
            {
                LineTypeConstants.Roll => await beasContext.CalculationSchemas
                                                           .AsNoTracking()
                                                           .FirstOrDefaultAsync(x =>
                                                               x.CalculationSchemaId ==
                                                                  line.CalculationSchemaIdSource, ct),

                _ => null
            };

            string? routing = null;

            // For a FreeHours schema, the routing number is the RollNr of the schema-roll row
            // whose own id equals that same source id.
            if (linkSchema?.CalculationSchemaType == CalculationSchemaTypeConstants.FreeHours)
            {
                var loadSchemaRolls = await beasContext.CalculationSchemaRolls
                                                       .AsNoTracking()
                                                       .FirstOrDefaultAsync(x =>
                                                               x.CalculationSchemaRollId ==
                                                               line.CalculationSchemaIdSource,
                                                           cancellationToken: ct);
                // When no schema-roll row is found, the routing stays null.
                routing = loadSchemaRolls?.RollNr.ToString();

            }
            else if (linkSchema != null)
            {
                // Reached only when a schema was found; otherwise the routing stays null.
                var roll = await beasContext.ColorationNumberMachines
                                            .AsNoTracking()
                                            .FirstOrDefaultAsync(x => x.CalculationSchemaId ==
                                                                  linkSchema.CalculationSchemaId, ct);
                // Otherwise the routing is the ColorationNumber of the first machine row linked to
                // the schema.
                routing = roll?.ColorationNumber;
            }

            // The routing description is matched on the line's OperationCode. When the code is
            // null, the query is skipped and the description stays null.
            var loadedRouting = line.OperationCode != null ?
                                await beasContext.BewegungsdatenNeuRouting
                                                 .AsNoTracking()
                                                 .FirstOrDefaultAsync(x => x.NeuRouting == line.OperationCode,
                                                                      ct) : null;

            return new PrecalculationPositionDto
            {
                PositionKey = $"{line.PrecalculationId}-{line.BuchnrId}",
                BuchnrId = line.BuchnrId,
                Position = line.PositionOverride!.Value,
                PositionText = line.PositionText,
                RoutingNumer = routing,
                RoutingDescription = loadedRouting?.Description,
                HasManualRouting = line.LineType == LineTypeConstants.Sample
            };
        }

        /// <summary>
        /// The checks run in a fixed order: the routing number must not be blank, no Roll line may
        /// already hold the requested position, and a routing-kind line with that position must
        /// exist. The new line is then placed one level below that routing line.
        /// </summary>
        public async Task<PrecalculationStructureChangeDto> CreateAsync(
            int precalculationId,
            PrecalculationInsertObjectDto dto,
            string currentUser,
            CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(dto.RoutingNumber))
                throw new BeasValidationException(
                    "RoutingWithoutPositionReferenceNotAllowed",
                    "A routing without a position reference is not allowed."
                );

            var currentPositions = await GetLinesAsync(precalculationId, ct);

            // Lines that carry a position and whose RouteKind is in possibleRouteKind are the
            // candidates for the reference line.
            var currentRoutingPositions = currentPositions.Where(x =>
                                                            x.PositionOverride != null &&
                                                            possibleRouteKind.Contains(x.RouteKind!))
                                                          .ToList();

            var filtered = currentRoutingPositions.Where(x =>
                                                             x.PositionOverride.Value == dto.ReferencePPosition)
                                                  .ToList();

            var currentLinesAssigned = currentPositions
                                       .Where(x => x.PositionOverride != null &&
                                                   x.LineType == LineTypeConstants.Roll)
                                       .ToList();

            var currentLinesAlreadyAssigned = currentLinesAssigned.Where(x =>
                                                      x.PositionOverride == dto.ReferencePPosition)
                                  .ToList();

            // This duplicate check runs before the reference check, so a position that already has
            // a Roll line is reported as existing even if a reference line is also present.
            if (currentLinesAlreadyAssigned.Any())
                throw new BeasValidationException(
                    "RoutingWithoutPositionReferenceNotAllowed",
                    $"A position already exists for: [{dto.ReferencePPosition}]."
                );

            if (!filtered.Any())
                throw new BeasValidationException(
                    "RoutingWithoutPositionReferenceNotAllowed",
                    $"A routing without a position reference is not allowed. " +
                    $"No position exist for: [{dto.ReferencePPosition}]."
                );

            // The first matching line, in the order GetLinesAsync returned them, becomes the
            // parent. The list is known to be non-empty because of the check above.
            var routingSelect = filtered.FirstOrDefault()!.BuchnrId;

            // That parent line is loaded again so that its Level can be read.
            var routing = await GetLinesAsync(precalculationId, routingSelect, ct);

            // The newest CreatedDate in the precalculation is used so that the new line can be
            // dated just after it.
            var latestCreatedDate =
                await beasContext.PrecalculationStructures.Where(x =>
                                     x.PrecalculationId == precalculationId)
                                 .OrderByDescending(x => x.CreatedDate)
                                 .Select(x => (DateTime?)x.CreatedDate)
                                 .FirstOrDefaultAsync(ct);

            // The new line is flagged as generated. Its PositionText is "P" followed by the
            // position, so position 3 gives "P3".
            var link = new PrecalculationStructureDB
            {
                PrecalculationId = precalculationId,
                ParentBuchnrId = routingSelect,
                LineType = LineTypeConstants.Roll,
                Level = (short)(routing.Level + 1),
                PositionOverride = dto.ReferencePPosition,
                PositionText = $"P{dto.ReferencePPosition}",
                OperationCode = dto.RoutingNumber,
                CalculationSchemaIdSource = dto.CalculationSchemaIdSource,
                IsRoot = false,
                IsGenerated = true,
                CreatedUser = currentUser,
                CreatedDate = latestCreatedDate != null ?
                    latestCreatedDate.Value.AddMilliseconds(1) :
                    DateTime.Now
            };

            // Both follow-up lookups read link.BuchnrId, so they run only after the save.
            await unitOfWork.repositoryManager.PrecalculationStructures.Create(link, ct);
            await unitOfWork.repositoryManager.Save(ct);

            var response =
                await unitOfWork.repositoryManager.Precalculations.GetChangeResponse(link.PrecalculationId, link.BuchnrId, ct);

            var originKey =
                await unitOfWork.repositoryManager.Precalculations.GetTopPositionKey(link.PrecalculationId, link.BuchnrId, ct);

            // When no top position key is found, the OriginPositionKey from the change response is
            // left as it is.
            if (originKey != null)
                response.OriginPositionKey = originKey;

            return response;
        }

        /// <summary>
        /// Deletes only the rows whose ParentBuchnrId is the given line, so deeper descendants are
        /// not matched. Every path that does not throw returns true.
        /// </summary>
        public async Task<bool> DeleteLinkedNodesAsync(int precalculationIdAttached, int buchnrIdAttached, CancellationToken ct)
        {
            var query = beasContext.PrecalculationStructures.Where(x =>
                                           x.PrecalculationId == precalculationIdAttached &&
                                           x.ParentBuchnrId == buchnrIdAttached);

            // The children are loaded only to decide whether the bulk delete should be called.
            var children = await query.ToListAsync(ct);

            if (children.Any())
                await queryConnector.BulkDeleteAsync(query, ct);

            return true;
        }

    public async Task<PrecalculationPositionDto?> GetByLineIdAsync(
        int precalculationId,
        int lineId,
        CancellationToken ct = default)
    {
        var line = await beasContext.PrecalculationStructures
            .AsNoTracking()
            .FirstOrDefaultAsync(
                x => x.PrecalculationId == precalculationId &&
                     x.BuchnrId == lineId,
                ct);

        // Only Item and Operation lines produce a DTO. A missing line, or a line of any other
        // type, gives null.
        if (line == null ||
            (line.LineType != (short)LineType.Item &&
             line.LineType != (short)LineType.Operation))
        {
            return null;
        }

        var header = await beasContext.Precalculations
            .AsNoTracking()
            .Where(x => x.Id == precalculationId)
            .Select(x => new
            {
                x.ActualPrice,
                x.Quantity1,
                x.Quantity2,
                x.Quantity3,
                x.Quantity4
            })
            .FirstOrDefaultAsync(ct);

        var result = ToDto(line);
        // Prices count as locked only when ActualPrice is 1. A missing header makes the comparison
        // null == 1, which is false.
        result.PricesLocked = header?.ActualPrice == 1;

        await FillMasterDataNamesAsync(result, ct);
        
        // Routing options here come from the BOM routing through GetRoutingPositionsAsync, not
        // from the structure block used by GetRoutingPositionOptionsAsync.
        result.RoutingPositions = await GetRoutingPositionsAsync(line, ct);
        // The four header quantities are paired by index with the line's four scale sales prices.
        // Any quantity is null when the header is missing.
        result.ScaleSteps = PrecalculationScaleStepDto.FromLine(line,
        [
            header?.Quantity1, header?.Quantity2,
            header?.Quantity3, header?.Quantity4
        ],
        [
            line.ScaleSalesPrice1, line.ScaleSalesPrice2,
            line.ScaleSalesPrice3, line.ScaleSalesPrice4
        ]);

        return result;
    }

    private async Task<List<PrecalculationRoutingPositionOption>>
        GetRoutingPositionsAsync(
            PrecalculationStructureDB line,
            CancellationToken ct)
    {
        // Mirror Bree V5 RoutingPositionFromPrecalc: only positions carrying a
        // planning type (work center group) of Cost center may be assigned to
        // a BOM node. The snapshots replace the former Ziduf4/3-to-master joins.
        var bomDocument = await beasContext.BomDocuments
            .AsNoTracking()
            .Where(p => p.Code == line.BomItemCode &&
                        p.Version == line.Version &&
                        p.Revision == line.Revision)
            .Select(p => new { p.RoutingId, p.BomDatevOrder })
            .FirstOrDefaultAsync(ct);

        // With no BOM document, or a null order, the value is "A". Otherwise it is trimmed and
        // uppercased, so " v 150" becomes "V 150". The same value is used for every option.
        var datevOrder = (bomDocument?.BomDatevOrder ?? "A")
            .Trim()
            .ToUpperInvariant();

        // Rows that are the same in every grouped field collapse into one option. Because
        // OperationSequence is part of the key, Min gives that same sequence, so a sequence of 0
        // produces OperationNumber 1. After the sort, DistinctBy keeps the first row for each
        // code, so code "0100" with sequences 20 and 10 keeps sequence 10.
        var positions = await beasContext.SpecificationStructures
            .AsNoTracking()
            .Where(p => p.ItemCode == line.ItemCode &&
                        p.VersionId == line.Version &&
                        p.RevisionId == line.Revision &&
                        p.RoutingId == line.BomRoutingId &&
                        p.PlanningGroup == CostCenterPlanningGroup.Code &&
                        !string.IsNullOrWhiteSpace(p.OperationCode))
            .GroupBy(p => new
            {
                p.OperationCode,
                p.OperationSequence,
                p.Operation,
                p.WorkCenterGroup,
                p.UnitGroup,
                p.SetupRate,
                p.RunRate,
                p.SetupTime,
                p.Description,
                p.LongDescription
            })
            .Select(p => new PrecalculationRoutingPositionOption
            {
                RoutingId = line.BomRoutingId ?? string.Empty,
                OperationCode = p.Key.OperationCode!,
                OperationSequence = p.Key.OperationSequence,
                Operation = p.Key.Operation,
                WorkCenterGroup = p.Key.WorkCenterGroup,
                UnitGroup = p.Key.UnitGroup,
                SetupRate = p.Key.SetupRate,
                RunRate = p.Key.RunRate,
                SetupTime = p.Key.SetupTime,
                Destination = p.Key.Description,
                Description = p.Key.LongDescription,
                DatevOrder = datevOrder,
                // Bree V5 neComRouderPosFromPrecalc: a position with no sequence
                // yet (never run through routing assignment) gets the next free
                // value. Min+1 stays below 10000 and above every used number.
                OperationNumber = p.Key.OperationSequence > 0
                    ? p.Key.OperationSequence
                    : p.Min(q => q.OperationSequence) + 1
            })
            .ToListAsync(ct);

        // Duplicate codes with differing sequences resolve to the BOM datev
        // order, then the lower sequence. One entry per operation code.
        return positions
            .OrderBy(p => p.OperationCode)
            .ThenBy(p => p.DatevOrder == "V 150" ? 0 : 1)
            .ThenBy(p => p.OperationSequence)
            .DistinctBy(p => p.OperationCode)
            .ToList();
    }
    }
}
