using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositionFormulas;

/// <summary>
/// Operational endpoints on WorkOrderPositionFormulas (J35_FORMEL).
/// </summary>
[Route("api/renriza/WorkOrderPositionFormulas")]
[Tags("Work Order Position Formulas")]
[RequirePermission("work-order-positions", AccessLevel.Read)]
public class WorkOrderPositionFormulasController : BaseODataController
{
    private readonly IWorkOrderPositionFormulasRepository workOrderPositionFormulasService;

    public WorkOrderPositionFormulasController(IWorkOrderPositionFormulasRepository workOrderPositionFormulasService)
    {
        // Only the recalculate action needs write access; the class-level attribute alone grants
        // read.
        this.workOrderPositionFormulasService = workOrderPositionFormulasService;
    }

    /// <summary>
    /// Recalculates the formula of the given position and returns the
    /// result serialized in PascalCase.
    /// </summary>
    [HttpPost("{keyDocEntry}/{keyLineNumber}/recalculate")]
    [RequirePermission("work-order-positions", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderPositionFormulaResultDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<WorkOrderPositionFormulaResultDto>> Recalculate(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken cancellationToken = default)
    {
        // Not-found and conflict outcomes are not checked here, so any 404 or 409 has to come from
        // the repository call itself.
        var result = await workOrderPositionFormulasService.RecalculateAsync(keyDocEntry, keyLineNumber, cancellationToken);
        // Serialized with the shared PascalCase options instead of the default camelCase, so
        // callers receive RENRIZA-style property names.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
