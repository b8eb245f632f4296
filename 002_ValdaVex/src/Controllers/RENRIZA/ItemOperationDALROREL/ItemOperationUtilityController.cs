using BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemOperationDALROREL;

/// <summary>
/// Controller for accessing Item Operation Utility Resources (DALROREL RENRIZA)
/// </summary>
[Route("api/renriza/ItemOperationUtility")]
[Tags("Item Operation Utility")]
public class ItemOperationUtilityController : BaseODataController
{
    private readonly IItemOperationDALRORELRepository dalrorelRepository;

    public ItemOperationUtilityController(IItemOperationDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    /// <summary>
    /// Get all Item Operation Utility Resources
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemOperationUtilityDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ItemOperationUtilityDto>> Get()
    {
        // Left as an IQueryable so that OData options applied to the request reach the database
        // query.
        return Ok(dalrorelRepository.GetUtilities());
    }
}
