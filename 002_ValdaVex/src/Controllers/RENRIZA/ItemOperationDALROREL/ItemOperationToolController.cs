using BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemOperationDALROREL;

/// <summary>
/// Controller for accessing Item Operation Tool Resources (DALROREL RENRIZA)
/// </summary>
[Route("api/renriza/ItemOperationTool")]
[Tags("Item Operation Tool")]
public class ItemOperationToolController : BaseODataController
{
    private readonly IItemOperationDALRORELRepository dalrorelRepository;

    public ItemOperationToolController(IItemOperationDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    /// <summary>
    /// Get all Item Operation Tool Resources
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemOperationToolDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ItemOperationToolDto>> Get()
    {
        // Returns an IQueryable rather than a list so OData query options translate into the
        // database query.
        return Ok(dalrorelRepository.GetTools());
    }
}
