/*
 * Serves work order calculation schemas through two reads. The list action returns the repository
 * query unchanged, while the keyed action narrows that same query to one row by four integer route
 * parts. The keyed action then writes that row with the shared PascalCase options. Both actions
 * use the one injected repository and fall under the read-only permission attribute on the class,
 * which names two keys.
 */
using System.Net.Mime;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderCalculationSchemas;

/// <summary>
/// Read-only exposure of the per-row calculation schemas of a work order,
/// keyed by DocEntry, LineNumber, CalcNrId and CalcHeaderId.
/// </summary>
[Route("api/renriza/WorkOrderCalculationSchemas")]
[Tags("Work Order Calculation Schemas")]
[RequirePermissionAny(AccessLevel.ReadOnly, "work-order-positions", "work-orders")]
public class WorkOrderCalculationSchemasController : BaseODataController
{
    private readonly IWorkOrderCalculationSchemasRepository workOrderCalculationSchemasRepository;

    public WorkOrderCalculationSchemasController(IWorkOrderCalculationSchemasRepository workOrderCalculationSchemasRepository)
    {
        this.workOrderCalculationSchemasRepository = workOrderCalculationSchemasRepository;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderCalculationSchemaDto>), 200)]
    public ActionResult<IQueryable<WorkOrderCalculationSchemaDto>> Get()
    {
        return Ok(workOrderCalculationSchemasRepository.Get());
    }

    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyCalcNrId}/{keyCalcHeaderId}")]
    [ProducesResponseType(typeof(WorkOrderCalculationSchemaDto), 200)]
    [ProducesResponseType(404)]
    public ActionResult<WorkOrderCalculationSchemaDto> Get([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyCalcNrId, [FromRoute] int keyCalcHeaderId)
    {
        // AsNoTracking keeps the loaded row out of the EF Core change tracker, which suits a read
        // that never saves. All four key parts must match, and FirstOrDefault yields null when no
        // row does.
        var item = workOrderCalculationSchemasRepository.Get()
            .AsNoTracking()
            .Where(x => x.DocEntry == keyDocEntry && x.LineNumber == keyLineNumber && x.CalcNrId == keyCalcNrId && x.CalcHeaderId == keyCalcHeaderId)
            .FirstOrDefault();
        // A missing row produces the RENRIZA not-found response carrying the entity code and all
        // four key parts instead of an empty body.
        if (item is null) return RENRIZANotFound("WORK_ORDER_CALCULATION_SCHEMA", keyDocEntry, keyLineNumber, keyCalcNrId, keyCalcHeaderId);
        // A found row is written through JsonResult with RenrizaJsonOptions.PascalCase rather than
        // Ok, so its property casing comes from those options and not from the default formatter.
        return new JsonResult(item, RenrizaJsonOptions.PascalCase);
    }
}
