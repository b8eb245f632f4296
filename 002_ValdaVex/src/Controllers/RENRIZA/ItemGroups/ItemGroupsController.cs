/*
 * Provides item groups as master data through one GET endpoint at api/renriza/ItemGroups, which
 * wraps the repository's Get result in an OK response.
 */
using BeasBusiness.Models.Item.ItemGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemGroups;

/// <summary>
/// Read-only controller for Item Groups
/// </summary>
[Route("api/renriza/ItemGroups")]
[Tags("Master Data")]
public class ItemGroupsController : BaseODataController
{
    private readonly IItemGroupsRepository itemGroupsService;

    public ItemGroupsController(IItemGroupsRepository itemGroupsService)
    {
        this.itemGroupsService = itemGroupsService;
    }

    /// <summary>
    /// Get all item groups
    /// </summary>
    [HttpGet]
    public ActionResult<IQueryable<ItemGroupDto>> Get()
    {
        // This action has no ProducesResponseType attribute, so only the ActionResult return type
        // declares what it returns.
        return Ok(itemGroupsService.Get());
    }
}
