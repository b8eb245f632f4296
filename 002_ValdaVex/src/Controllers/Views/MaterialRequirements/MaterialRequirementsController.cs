using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.MaterialRequirement;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace ValdaVex.Controllers.Views.MaterialRequirements;

/// <summary>
/// ApiController makes a missing or unreadable body return 400 before the action runs, so request
/// is non-null below.
/// </summary>
[ApiController]
[Route("api/views/material-requirements")]
[Tags("Material Requirements")]
[RequirePermission("material-requirements", BeasBusiness.Models.Permission.AccessLevel.ReadOnly)]
public class MaterialRequirementsController : ControllerBase
{
    private readonly IMaterialRequirementRepository _repository;
    private readonly ILogger<MaterialRequirementsController> _logger;

    public MaterialRequirementsController(IMaterialRequirementRepository repository,
        ILogger<MaterialRequirementsController> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    /// <summary>
    /// Retrieves material requirements for manufacturing processes based on filter criteria.
    /// This endpoint loads work orders (FABORDEM), sales orders (ENCOMPRA), and material
    /// inventory (EMERESTO) to analyze material requirements for one or more manufacturing processes.
    /// Results are cached in-memory using the same cache key format as BeasMRP for consistency.
    /// All numeric fields are rounded to 2 decimal places.
    /// Uses POST with JSON body to avoid URL length limitations with large filter values.
    /// </summary>
    /// <param name="request">The material requirement request with filter criteria</param>
    /// <param name="cancellationToken">Cancellation token for async operation</param>
    /// <returns>Material requirement result containing work orders, sales orders, and inventory</returns>
    [HttpPost]
    [ProducesResponseType(typeof(MaterialRequirementResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<MaterialRequirementResult>> GetMaterialRequirements(
        [FromBody] MaterialRequirementRequest request,
        CancellationToken cancellationToken)
    {
        // Validate at least one filter is provided
        if (string.IsNullOrWhiteSpace(request.Barcode) &&
            !request.WorkOrderId.HasValue &&
            (request.WorkOrderIds == null || request.WorkOrderIds.Count == 0) &&
            !request.SalesOrderId.HasValue &&
            string.IsNullOrWhiteSpace(request.CustomFilter))
        {
            // Accepted filters are Barcode, WorkOrderId, a non-empty WorkOrderIds list,
            // SalesOrderId or CustomFilter; whitespace-only strings count as absent. This
            // exception is thrown rather than returned as BadRequest, so the status a client sees
            // depends on the pipeline's exception handling.
            throw new ArgumentException("At least one filter criterion is required. Please provide a barcode, workOrderId, salesOrderId, or customFilter.");
        }

        // Normalize the request
        request.Normalize();

        // Call the repository method
        var result = await _repository.LoadMaterialRequirementsAsync(request, cancellationToken);

        // Normalize runs only after the filter check, so validation sees the raw request values.
        return Ok(result);
    }
}
