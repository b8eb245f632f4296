/*
 * Runs formula work for one work order position, identified by document entry and line number. A
 * POST recalculates the formulas and a GET lists the position's formula variables. Both actions
 * pass the request's cancellation token to the injected repository and return its result through
 * JsonResult with the PascalCase options. The class requires read-only access to
 * work-order-positions, and recalculation adds a Standard-level requirement on the same key.
 */
using System.Net.Mime;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositionFormulas;

/// <summary>
/// Recalculate and variable lookup for the formulas of a work order position.
/// </summary>
[Route("api/renriza/WorkOrderPositionFormulas")]
[Tags("Work Order Position Formulas")]
[RequirePermission("work-order-positions", AccessLevel.ReadOnly)]
public class WorkOrderPositionFormulasController : BaseODataController
{
    private readonly IWorkOrderPositionFormulasRepository workOrderPositionFormulasService;

    public WorkOrderPositionFormulasController(IWorkOrderPositionFormulasRepository workOrderPositionFormulasService)
    {
        this.workOrderPositionFormulasService = workOrderPositionFormulasService;
    }

    [HttpPost("{keyDocEntry}/{keyLineNumber}/recalculate")]
    [RequirePermission("work-order-positions", AccessLevel.Standard)]
    [ProducesResponseType(typeof(WorkOrderPositionFormulaResultDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<WorkOrderPositionFormulaResultDto>> Recalculate([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, CancellationToken cancellationToken = default)
    {
        // ASP.NET Core binds the CancellationToken parameter to the request's abort token, which
        // lets the repository see a dropped request. Unlike the write actions that use
        // GetCurrentUser, this one passes no user name.
        var result = await workOrderPositionFormulasService.RecalculateAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("{keyDocEntry}/{keyLineNumber}/variables")]
    [ProducesResponseType(typeof(List<WorkOrderPositionFormulaVariableDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<List<WorkOrderPositionFormulaVariableDto>>> GetVariables([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, CancellationToken cancellationToken = default)
    {
        // Only the read-only class permission applies here, because this action has no permission
        // attribute of its own.
        var result = await workOrderPositionFormulasService.GetVariablesAsync(keyDocEntry, keyLineNumber, cancellationToken);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
