using BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemOperationDALROREL;

/// <summary>
/// Controller for accessing Item Operation Parallel Resources (DALROREL RENRIZA)
/// </summary>
[Route("api/renriza/ItemOperationParallel")]
[Tags("Item Operation Parallel")]
public class ItemOperationParallelController : BaseODataController
{
    private readonly IItemOperationDALRORELRepository dalrorelRepository;

    public ItemOperationParallelController(IItemOperationDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    /// <summary>
    /// Get all Item Operation Parallel Resources
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemOperationParallelDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ItemOperationParallelDto>> Get()
    {
        // The query is left unexecuted so OData filtering and paging can shape it before the
        // database is hit.
        return Ok(dalrorelRepository.GetParallelResources());
    }
}
