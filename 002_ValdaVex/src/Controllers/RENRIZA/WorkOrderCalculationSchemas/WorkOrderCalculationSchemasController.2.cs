/*
 * Serves calculation schema rows read-only in two ways: the parameterless Get returns the
 * repository query untouched, while the four-key Get narrows that same query to one row or answers
 * not found. Only the by-key result is serialized with the shared PascalCase options; the
 * collection goes through Ok.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Exceptions;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderCalculationSchemas;

/// <summary>
/// Read-only endpoints for Work Order Calculation Schemas ([FMEL_SCHEMA]).
/// </summary>
[Route("api/renriza/WorkOrderCalculationSchemas")]
[Tags("Work Order Calculation Schemas")]
[RequirePermission("work-orders", AccessLevel.Read)]
public class WorkOrderCalculationSchemasController : BaseODataController
{
    private readonly IWorkOrderCalculationSchemasRepository workOrderCalculationSchemasRepository;

    public WorkOrderCalculationSchemasController(IWorkOrderCalculationSchemasRepository workOrderCalculationSchemasRepository)
    {
        this.workOrderCalculationSchemasRepository = workOrderCalculationSchemasRepository;
    }

    /// <summary>
    /// Returns an OData-queryable collection of schemas.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderCalculationSchemaDto>), 200)]
    public ActionResult<IQueryable<WorkOrderCalculationSchemaDto>> Get()
    {
        return Ok(workOrderCalculationSchemasRepository.Get());
    }

    /// <summary>
    /// Gets a schema by composite key (DocEntry, LineNumber, CalcNrId, CalcHeaderId).
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyCalcNrId}/{keyCalcHeaderId}")]
    [ProducesResponseType(typeof(WorkOrderCalculationSchemaDto), 200)]
    [ProducesResponseType(404)]
    public ActionResult<WorkOrderCalculationSchemaDto> Get(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyCalcNrId,
        [FromRoute] int keyCalcHeaderId)
    {
        // AsNoTracking keeps EF Core from adding the returned entity to its change tracker, since
        // this action only reads it.
        var query = workOrderCalculationSchemasRepository.Get().AsNoTracking();
        // All four keys must match; e.g. a request to .../10/2/1/3 looks for DocEntry 10,
        // LineNumber 2, CalcNrId 1 and CalcHeaderId 3, and FirstOrDefault yields null if no row
        // has all four.
        var result = query.Where(x =>
            x.DocEntry == keyDocEntry &&
            x.LineNumber == keyLineNumber &&
            x.CalcNrId == keyCalcNrId &&
            x.CalcHeaderId == keyCalcHeaderId).FirstOrDefault();

        // The not-found response receives the entity name and each of the four key names with the
        // value that was requested.
        if (result == null)
            return RENRIZANotFound("Work Order Calculation Schema",
                ("DocEntry", keyDocEntry),
                ("LineNumber", keyLineNumber),
                ("CalcNrId", keyCalcNrId),
                ("CalcHeaderId", keyCalcHeaderId));

        // JsonResult with RenrizaJsonOptions.PascalCase is used instead of Ok so property names
        // follow those shared options rather than the default formatter.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
