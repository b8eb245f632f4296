/*
 * Exposes the positions of a precalculation over HTTP and hands all work to four injected
 * collaborators: the positions service for rows, cells, structure changes, schemas, functions and
 * recalculation; the engine for capabilities; the calculator for scale structures and cost
 * elements; and the short-variant repository for the variant list. Most actions await a single
 * collaborator call keyed by the route ids and map the outcome onto HTTP: a null result becomes
 * the RENRIZANotFound response, a value becomes 200, and a void call becomes 204. The class
 * carries the read-level permission, and every non-GET action adds a write-level one. No state is
 * shared between requests beyond the constructor-injected collaborators. Insert and Copy run their
 * result through Worded before answering, so the structure change is sent with its skip reason
 * filled in.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Precalculations;

/// <summary>
/// REST surface for the positions of a precalculation: the editable position grid — its rows, and the
/// cost and operation cells — plus the structure changes (insert, remove, paste, copy), completeness,
/// sales price, cost schema, the costing functions and the recalculation. Resolves the acting employee,
/// delegates to the service and returns a 404 for a missing record.
/// </summary>
[Route("api/renriza/PrecalculationPositions")]
[Tags("Precalculations")]
[RequirePermission("precalculations", AccessLevel.Read)]
public class PrecalculationPositionsController(
    IPrecalculationPositionsRepository positionsService, IPrecalculationEngine engine,
    IPrecalculationCalculator calculator, IShortVariantsRepository shortVariants) : BaseODataController
{
    /// <summary>
    /// GET /api/renriza/PrecalculationPositions/{precalculationId}/Variants — the costing's position-variant list.
    /// </summary>
    [HttpGet("{precalculationId:int}/Variants")]
    [ProducesResponseType(typeof(List<ShortVariantDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetVariants([FromRoute] int precalculationId, CancellationToken ct)
    {
        // Variants come from the short-variant repository, not the positions service. A null
        // result means not found, while an empty list is still non-null and goes out as a 200 with
        // an empty array.
        var variants = await shortVariants.GetForPrecalculationAsync(precalculationId, ct);
        if (variants is null)
            return RENRIZANotFound("PRECALCULATION", precalculationId);

        // A JsonResult is built directly instead of calling Ok, so these PascalCase serializer
        // options, rather than the default output formatter settings, decide how the property
        // names are written.
        return new JsonResult(variants, Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// GET /api/renriza/PrecalculationPositions/EngineCapabilities — what the pricing engine can compute.
    /// With a <c>precalculationId</c> the answer only reports <c>Recalculate</c>; otherwise the engine's
    /// global capabilities.
    /// </summary>
    [HttpGet("EngineCapabilities")]
    [ProducesResponseType(typeof(PrecalculationEngineCapabilitiesDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<PrecalculationEngineCapabilitiesDto>> GetEngineCapabilities(
        [FromQuery] int? precalculationId, CancellationToken ct)
    {
        // The property pattern is false for null, zero and negatives. For example,
        // precalculationId=7 returns a DTO with only Recalculate set and never asks the engine,
        // while 0 or an absent query value falls through to the engine call.
        if (precalculationId is > 0)
            return Ok(new PrecalculationEngineCapabilitiesDto { Recalculate = true });

        // The engine's answer is passed through unchanged via Ok, so it uses the default formatter
        // and not the PascalCase options used for the variant list.
        var capabilities = await engine.GetCapabilitiesAsync(ct);
        return Ok(capabilities);
    }

    /// <summary>GET /api/renriza/PrecalculationPositions/{precalculationId}/Root — the costing's own row.</summary>
    [HttpGet("{precalculationId:int}/Root")]
    [ProducesResponseType(typeof(PrecalculationPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PrecalculationPositionDto>> GetRoot(
        [FromRoute] int precalculationId, CancellationToken ct)
    {
        // Any null from the service becomes a not-found naming the position entity. The variant,
        // structure and cost-element endpoints name the precalculation instead.
        var root = await positionsService.GetRootAsync(precalculationId, ct);
        if (root is null)
            return RENRIZANotFound("PRECALCULATION_POSITION", precalculationId, 100);

        return Ok(root);
    }

    /// <summary>GET /api/renriza/PrecalculationPositions/{precalculationId}/{lineId} — one grid row.</summary>
    [HttpGet("{precalculationId:int}/{lineId:int}")]
    [ProducesResponseType(typeof(PrecalculationPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PrecalculationPositionDto>> Get(
        [FromRoute] int precalculationId, [FromRoute] int lineId, CancellationToken ct)
    {
        // Both route ids go to the service and, on a null result, into the not-found response, so
        // the client sees which row of which costing was missing.
        var position = await positionsService.GetAsync(precalculationId, lineId, ct);
        if (position is null)
            return RENRIZANotFound("PRECALCULATION_POSITION", precalculationId, lineId);

        return Ok(position);
    }

    /// <summary>
    /// PUT /api/renriza/PrecalculationPositions/{precalculationId}/{lineId} — update one grid row.
    /// </summary>
    [HttpPut("{precalculationId:int}/{lineId:int}")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(typeof(PrecalculationPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    public async Task<ActionResult<PrecalculationPositionDto>> Put(
        [FromRoute] int precalculationId, [FromRoute] int lineId, [FromBody] PrecalculationPositionDto dto,
        CancellationToken ct)
    {
        // The body DTO and the route ids reach the service separately, and this method never
        // compares them. Whatever the service returns is sent as 200. This method's own code
        // produces none of the error statuses listed above, so those can only come from the
        // service or from the surrounding pipeline.
        var position = await positionsService.UpdateAsync(precalculationId, lineId, dto, GetCurrentUser(), ct);
        return Ok(position);
    }

    /// <summary>
    /// GET /api/renriza/PrecalculationPositions/{precalculationId}/{lineId}/Cost — the row's cost-sheet cell;
    /// a 404 when the row carries none.
    /// </summary>
    [HttpGet("{precalculationId:int}/{lineId:int}/Cost")]
    [ProducesResponseType(typeof(PrecalculationCostPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PrecalculationCostPositionDto>> GetCost(
        [FromRoute] int precalculationId, [FromRoute] int lineId, CancellationToken ct)
    {
        // Any null from the service lands on the same not-found call, which names the position and
        // both ids.
        var cell = await positionsService.GetCostAsync(precalculationId, lineId, ct);
        if (cell is null)
            return RENRIZANotFound("PRECALCULATION_POSITION", precalculationId, lineId);

        return Ok(cell);
    }

    /// <summary>
    /// PUT /api/renriza/PrecalculationPositions/{precalculationId}/{lineId}/Cost — update the cost-sheet cell.
    /// </summary>
    [HttpPut("{precalculationId:int}/{lineId:int}/Cost")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(typeof(PrecalculationCostPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public async Task<ActionResult<PrecalculationCostPositionDto>> PutCost(
        [FromRoute] int precalculationId, [FromRoute] int lineId, [FromBody] PrecalculationCostPositionDto dto,
        CancellationToken ct)
    {
        // The acting user is resolved per request by GetCurrentUser and handed to the service
        // together with the edited cell. The returned cell is answered as is.
        var cell = await positionsService.UpdateCostAsync(precalculationId, lineId, dto, GetCurrentUser(), ct);
        return Ok(cell);
    }

    /// <summary>
    /// GET /api/renriza/PrecalculationPositions/{precalculationId}/{lineId}/Operation — the row's
    /// operation-sheet cell; a 404 when the row carries none.
    /// </summary>
    [HttpGet("{precalculationId:int}/{lineId:int}/Operation")]
    [ProducesResponseType(typeof(PrecalculationOperationPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PrecalculationOperationPositionDto>> GetOperation(
        [FromRoute] int precalculationId, [FromRoute] int lineId, CancellationToken ct)
    {
        // Same null-to-404 mapping as the cost cell. The entity name stays the position, not the
        // operation.
        var cell = await positionsService.GetOperationAsync(precalculationId, lineId, ct);
        if (cell is null)
            return RENRIZANotFound("PRECALCULATION_POSITION", precalculationId, lineId);

        return Ok(cell);
    }

    /// <summary>
    /// PUT /api/renriza/PrecalculationPositions/{precalculationId}/{lineId}/Operation — update the
    /// operation-sheet cell.
    /// </summary>
    [HttpPut("{precalculationId:int}/{lineId:int}/Operation")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(typeof(PrecalculationOperationPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public async Task<ActionResult<PrecalculationOperationPositionDto>> PutOperation(
        [FromRoute] int precalculationId, [FromRoute] int lineId, [FromBody] PrecalculationOperationPositionDto dto,
        CancellationToken ct)
    {
        // Mirrors the cost-cell update: the route ids, the body and the current user go to the
        // service, and its result is sent back with 200.
        var cell = await positionsService.UpdateOperationAsync(precalculationId, lineId, dto, GetCurrentUser(), ct);
        return Ok(cell);
    }

    /// <summary>
    /// POST /api/renriza/PrecalculationPositions/{precalculationId}/Insert — insert an article into the
    /// costing's structure; the answer carries the recorded change with its worded skip reason.
    /// </summary>
    [HttpPost("{precalculationId:int}/Insert")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(typeof(PrecalculationStructureChangeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    public async Task<ActionResult<PrecalculationStructureChangeDto>> Insert(
        [FromRoute] int precalculationId, [FromBody] PrecalculationInsertObjectDto dto, CancellationToken ct)
    {
        // Only the route id and the body identify what is inserted. The service returns the change
        // record that Worded then completes.
        var change = await positionsService.InsertAsync(precalculationId, dto, GetCurrentUser(), ct);
        // Worded runs before Ok so the skip reason is already filled in when the DTO is
        // serialized.
        return Ok(Worded(change));
    }

    /// <summary>
    /// DELETE /api/renriza/PrecalculationPositions/{precalculationId}/{lineId} — remove the position
    /// (204 No Content).
    /// </summary>
    [HttpDelete("{precalculationId:int}/{lineId:int}")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> Remove(
        [FromRoute] int precalculationId, [FromRoute] int lineId, CancellationToken ct)
    {
        // The service call returns nothing to inspect, so the 204 is sent whenever the call
        // completes without throwing.
        await positionsService.RemoveAsync(precalculationId, lineId, ct);
        return NoContent();
    }

    /// <summary>
    /// POST /api/renriza/PrecalculationPositions/{precalculationId}/Paste — the grid's paste: the source
    /// position is moved or copied to the target position; <c>Move</c> chooses between the two.
    /// Answers the number the service returns.
    /// </summary>
    [HttpPost("{precalculationId:int}/Paste")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(typeof(int), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public async Task<ActionResult<int>> Paste(
        [FromRoute] int precalculationId, [FromBody] PrecalculationPasteDto dto, CancellationToken ct)
    {
        // Source, target and the move flag all come from the body, and only the costing id comes
        // from the route. The integer the service returns is answered unchanged.
        var result = await positionsService.PasteAsync(
            precalculationId, dto.SourceLineId, dto.TargetLineId, dto.Move, ct);
        return Ok(result);
    }

    /// <summary>
    /// POST /api/renriza/PrecalculationPositions/{precalculationId}/Copy — copy the whole costing into a new
    /// one; the answer carries the recorded change with its worded skip reason.
    /// </summary>
    [HttpPost("{precalculationId:int}/Copy")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(typeof(PrecalculationStructureChangeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PrecalculationStructureChangeDto>> Copy(
        [FromRoute] int precalculationId, CancellationToken ct)
    {
        // No body is read. The route id alone selects the costing to copy, and the resulting
        // change record goes through Worded like an insert.
        var change = await positionsService.CopyCalculationAsync(precalculationId, GetCurrentUser(), ct);
        return Ok(Worded(change));
    }

    /// <summary>
    /// GET /api/renriza/PrecalculationPositions/{precalculationId}/{lineId}/BlanketAgreements — the
    /// blanket-agreement links of a row.
    /// </summary>
    [HttpGet("{precalculationId:int}/{lineId:int}/BlanketAgreements")]
    [ProducesResponseType(typeof(List<PrecalculationBlanketAgreementDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<PrecalculationBlanketAgreementDto>>> GetBlanketAgreements(
        [FromRoute] int precalculationId, [FromRoute] int lineId, CancellationToken ct)
    {
        // No null check is made. The list from the service is returned as given, including an
        // empty one.
        var agreements = await positionsService.GetBlanketAgreementsAsync(precalculationId, lineId, ct);
        return Ok(agreements);
    }

    /// <summary>
    /// GET /api/renriza/PrecalculationPositions/{precalculationId}/Completeness — the completeness check
    /// items of the costing.
    /// </summary>
    [HttpGet("{precalculationId:int}/Completeness")]
    [ProducesResponseType(typeof(List<PrecalculationCompletenessDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<PrecalculationCompletenessDto>>> GetCompleteness(
        [FromRoute] int precalculationId, CancellationToken ct)
    {
        // The completeness items are passed through without filtering or reshaping.
        var completeness = await positionsService.GetCompletenessAsync(precalculationId, ct);
        return Ok(completeness);
    }

    /// <summary>
    /// POST /api/renriza/PrecalculationPositions/{precalculationId}/Completeness — save the completeness
    /// ticks (204 No Content).
    /// </summary>
    [HttpPost("{precalculationId:int}/Completeness")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> Complete(
        [FromRoute] int precalculationId, [FromBody] List<PrecalculationCompleteDto> items, CancellationToken ct)
    {
        // The posted list goes to the service exactly as bound, so an empty list is forwarded too.
        await positionsService.CompleteAsync(precalculationId, items, ct);
        return NoContent();
    }

    /// <summary>
    /// GET /api/renriza/PrecalculationPositions/{precalculationId}/{lineId}/SchemaResult — the row's cost
    /// schema result.
    /// </summary>
    [HttpGet("{precalculationId:int}/{lineId:int}/SchemaResult")]
    [ProducesResponseType(typeof(PrecalculationSchemaResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PrecalculationSchemaResultDto>> GetSchemaResult(
        [FromRoute] int precalculationId, [FromRoute] int lineId, CancellationToken ct)
    {
        // The service result is handed to Ok without a null test.
        var result = await positionsService.GetSchemaResultAsync(precalculationId, lineId, ct);
        return Ok(result);
    }

    /// <summary>
    /// POST /api/renriza/PrecalculationPositions/{precalculationId}/{lineId}/SalesPrice — record a sales
    /// price and its scale for the row (204 No Content).
    /// </summary>
    [HttpPost("{precalculationId:int}/{lineId:int}/SalesPrice")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> SetSalesPrice(
        [FromRoute] int precalculationId, [FromRoute] int lineId, [FromBody] PrecalculationSalesPriceDto dto,
        CancellationToken ct)
    {
        // Only Price and Scale are taken from the body. Both are forwarded together with the route
        // ids.
        await positionsService.SetSalesPriceAsync(precalculationId, lineId, dto.Price, dto.Scale, ct);
        return NoContent();
    }

    /// <summary>
    /// GET /api/renriza/PrecalculationPositions/{precalculationId}/{lineId}/Schema — the row's cost schema.
    /// </summary>
    [HttpGet("{precalculationId:int}/{lineId:int}/Schema")]
    [ProducesResponseType(typeof(PrecalculationAssemblySchemaDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<PrecalculationAssemblySchemaDto>> GetAssemblySchema(
        [FromRoute] int precalculationId, [FromRoute] int lineId, CancellationToken ct)
    {
        // The service result is answered directly, and this method adds no status of its own.
        var schema = await positionsService.GetAssemblySchemaAsync(precalculationId, lineId, ct);
        return Ok(schema);
    }

    /// <summary>
    /// PUT /api/renriza/PrecalculationPositions/{precalculationId}/{lineId}/Schema — save the row's cost schema.
    /// </summary>
    [HttpPut("{precalculationId:int}/{lineId:int}/Schema")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(typeof(PrecalculationAssemblySchemaDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public async Task<ActionResult<PrecalculationAssemblySchemaDto>> UpdateAssemblySchema(
        [FromRoute] int precalculationId, [FromRoute] int lineId, [FromBody] PrecalculationAssemblySchemaDto dto,
        CancellationToken ct)
    {
        // The saved schema comes back from the service and is returned as the response body, so
        // the client receives the service's version rather than an echo of what it sent.
        var schema = await positionsService.UpdateAssemblySchemaAsync(precalculationId, lineId, dto, ct);
        return Ok(schema);
    }

    /// <summary>
    /// POST /api/renriza/PrecalculationPositions/{precalculationId}/{lineId}/Schema/CopyToOtherAssemblies —
    /// copy a schema line to the other assemblies of the costing.
    /// </summary>
    [HttpPost("{precalculationId:int}/{lineId:int}/Schema/CopyToOtherAssemblies")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(typeof(PrecalculationSchemaCopyResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public async Task<ActionResult<PrecalculationSchemaCopyResultDto>> CopySchemaToOtherAssemblies(
        [FromRoute] int precalculationId, [FromRoute] int lineId, [FromBody] PrecalculationSchemaCopyDto dto,
        CancellationToken ct)
    {
        // The assembly line comes from the route and the schema line from the body. The copy
        // result is answered with 200.
        var result = await positionsService.CopySchemaLineToAssembliesAsync(
            precalculationId, lineId, dto.SchemaLineId, ct);
        return Ok(result);
    }

    /// <summary>
    /// POST /api/renriza/PrecalculationPositions/{precalculationId}/Functions/{function} — the costing functions:
    /// <list type="bullet">
    ///   <item><c>Valuation</c> — revaluate with <c>Valuation</c> and the optional <c>Valuation2</c>.</item>
    ///   <item><c>Schema</c> — replace the costing's cost schema with <c>SchemaId</c>.</item>
    ///   <item><c>Scrap</c> — apply the scrap value (<c>Scrap</c>, 0 when absent).</item>
    ///   <item><c>RefreshSchema</c> — refresh the cost schema.</item>
    ///   <item><c>Variant</c> — replace the variant calculation (<c>Variant</c> required).</item>
    /// </list>
    /// An unknown function is a 404.
    /// </summary>
    [HttpPost("{precalculationId:int}/Functions/{function}")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> ApplyFunction(
        [FromRoute] int precalculationId, [FromRoute] string function,
        [FromBody] PrecalculationFunctionDto dto, CancellationToken ct)
    {
        // Lowercasing with the invariant culture makes the function name case-insensitive
        // regardless of server culture. For example, "RefreshSchema" and "REFRESHSCHEMA" both
        // reach the refreshschema case.
        switch (function.ToLowerInvariant())
        {
            case "valuation":
                // A missing Valuation is coalesced so the service never receives null for it,
                // while Valuation2 is forwarded as is and may be null.
                await positionsService.RevaluateAsync(precalculationId, dto.Valuation ?? "", dto.Valuation2, ct);
                break;
            case "schema":
                // SchemaId gets the same null coalescing as Valuation before it reaches the
                // service.
                await positionsService.ReplaceSchemaAsync(precalculationId, dto.SchemaId ?? "", ct);
                break;
            case "scrap":
                // A missing Scrap becomes the decimal literal 0m, so a body without Scrap applies
                // a zero scrap value.
                await positionsService.ApplyScrapAsync(precalculationId, dto.Scrap ?? 0m, ct);
                break;
            case "refreshschema":
                // This is the only function that ignores the body entirely.
                await positionsService.RefreshSchemaAsync(precalculationId, ct);
                break;
            case "variant":
                // The check rejects null, empty and whitespace-only variants with a 400 before the
                // service is called. Past it, dto.Variant is known to hold text.
                if (string.IsNullOrWhiteSpace(dto.Variant))
                    return BadRequest("A variant is required.");
                // By this point the whitespace check has already passed, so the variant forwarded
                // here is always non-blank.
                await positionsService.ReplaceVariantAsync(precalculationId, dto.Variant, ct);
                break;
            default:
                // This uses the parameterless NotFound, not the RENRIZANotFound helper, so an
                // unknown function name carries no entity or id, and no service call has been
                // made.
                return NotFound();
        }
        // This is reached only after one of the matched cases has awaited its service call without
        // throwing.
        return NoContent();
    }

    /// <summary>
    /// GET /api/renriza/PrecalculationPositions/{precalculationId}/Structure/Scale/{step} — the costing's
    /// position structure at the given step (1 to 4).
    /// </summary>
    [HttpGet("{precalculationId:int}/Structure/Scale/{step:int:range(1,4)}")]
    [ProducesResponseType(typeof(List<PrecalculationStructureDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<List<PrecalculationStructureDto>>> GetStructureAtScale(
        [FromRoute] int precalculationId, [FromRoute] int step, CancellationToken ct)
    {
        // The route constraint limits step to 1 through 4. A request with step 5 does not match
        // this route, so it never reaches the action. A null from the calculator is treated as a
        // missing precalculation.
        var structure = await calculator.CalculateAtScaleAsync(precalculationId, step, ct);
        if (structure is null)
            return RENRIZANotFound("PRECALCULATION", precalculationId);

        // The JsonResult uses the PascalCase options like the variant list, so the structure keeps
        // the same naming as that endpoint.
        return new JsonResult(structure, Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// GET /api/renriza/PrecalculationPositions/{precalculationId}/CostElements — the costing's cost elements.
    /// </summary>
    [HttpGet("{precalculationId:int}/CostElements")]
    [ProducesResponseType(typeof(PrecalculationCostElementsDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PrecalculationCostElementsDto>> GetCostElements(
        [FromRoute] int precalculationId, CancellationToken ct)
    {
        // Cost elements come from the calculator, not the positions service. Null maps to a
        // not-found on the precalculation.
        var costElements = await calculator.CalculateCostElementsAsync(precalculationId, ct);
        if (costElements is null)
            return RENRIZANotFound("PRECALCULATION", precalculationId);

        // The cost elements are serialized with the same PascalCase options as the structure
        // endpoint.
        return new JsonResult(costElements, Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// POST /api/renriza/PrecalculationPositions/{precalculationId}/Calculate — recalculate the costing on
    /// demand (204 No Content).
    /// </summary>
    [HttpPost("{precalculationId:int}/Calculate")]
    [RequirePermission("precalculations", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> Calculate(
        [FromRoute] int precalculationId, CancellationToken ct)
    {
        // Recalculation goes through the positions service, not the injected engine or calculator.
        // The 204 follows once the call completes without throwing.
        await positionsService.CalculateAsync(precalculationId, ct);
        return NoContent();
    }

    // fills the worded reason of a skipped calculation from its business rule
    private PrecalculationStructureChangeDto Worded(PrecalculationStructureChangeDto change)
    {
        // The pattern matches only when CalculationSkipped holds a value and binds that value to
        // skip. Otherwise CalculationSkippedReason is left as the service set it. The rule is
        // turned into words by the classifier returned from Classifier.
        if (change.CalculationSkipped is { } skip)
            change.CalculationSkippedReason = Classifier().BusinessRuleReason(skip);

        // The same instance that came in is returned after being changed in place, so the callers
        // can wrap the call directly in Ok.
        return change;
    }
}
