/*
 * Exposes one GET endpoint that returns the alternative resources of item operations. The
 * repository's IQueryable is wrapped in a 200 response as it is, with no filtering or
 * materializing done here.
 */
using BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemOperationDALROREL;

/// <summary>
/// Controller for accessing Item Operation Alternative Resources (DALROREL RENRIZA)
/// </summary>
[Route("api/renriza/ItemOperationAlternative")]
[Tags("Item Operation Alternative")]
public class ItemOperationAlternativeController : BaseODataController
{
    /// <summary>
    /// Injected repository that supplies the alternative-resource query.
    /// </summary>
    private readonly IItemOperationDALRORELRepository dalrorelRepository;

    public ItemOperationAlternativeController(IItemOperationDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    /// <summary>
    /// Get all Item Operation Alternative Resources
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemOperationAlternativeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ItemOperationAlternativeDto>> Get()
    {
        // No null or empty check is made: whatever GetAlternativeResources returns is sent with
        // status 200, including an empty query.
        return Ok(dalrorelRepository.GetAlternativeResources());
    }
}
