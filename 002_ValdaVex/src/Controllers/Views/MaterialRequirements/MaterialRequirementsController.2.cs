using System.Threading;
using System.Threading.Tasks;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.MaterialRequirement;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace ValdaVex.Controllers.Views.MaterialRequirements;

/// <summary>
/// Material Requirements API Controller
/// </summary>
[ApiController]
[Route("api/views/material-requirements")]
[Tags("Material Requirements")]
[RequirePermission("material-requirements", BeasBusiness.Models.Permission.AccessLevel.ReadOnly)]
public class MaterialRequirementsController : ControllerBase
{
    private readonly IMaterialRequirementRepository _repository;
    private readonly ILogger<MaterialRequirementsController> _logger;

    public MaterialRequirementsController(
        IMaterialRequirementRepository repository,
        ILogger<MaterialRequirementsController> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    /// <summary>
    /// POST /api/views/material-requirements
    /// Calculates material requirements for the given filter criteria
    /// </summary>
    /// <param name="request">Material requirement request</param>
    /// <param name="cancellationToken">Cancellation token for this request</param>
    /// <returns>Material requirement result</returns>
    /// <response code="200">Material requirements calculated successfully</response>
    /// <response code="400">Invalid request parameters</response>
    /// <response code="500">Internal server error</response>
    [HttpPost]
    [ProducesResponseType(typeof(MaterialRequirementResult), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<MaterialRequirementResult>> GetMaterialRequirements(
        [FromBody] MaterialRequirementRequest request,
        CancellationToken cancellationToken)
    {
        // Validate that at least one filter is provided
        if (string.IsNullOrWhiteSpace(request.Barcode) &&
            !request.WorkOrderId.HasValue &&
            (request.WorkOrderIds == null || request.WorkOrderIds.Count == 0) &&
            !request.SalesOrderId.HasValue &&
            string.IsNullOrWhiteSpace(request.CustomFilter))
        {
            // Rejects a request where every filter is empty; a WorkOrderIds list with no items
            // counts as empty.
            return BadRequest(new
            {
                message = "At least one filter criteria is required",
                details = "Please provide a barcode, workOrderId, salesOrderId, or customFilter"
            });
        }

        // Normalize runs only after validation, so the check above sees the values as sent.
        request.Normalize();

        var result = await _repository.LoadMaterialRequirementsAsync(request, cancellationToken);
        return Ok(result);
    }
}
