/*
 * Provides a single GET that returns the item group query from the injected repository, listed
 * under the Master Data tag.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemGroups
{
    [Route("api/renriza/ItemGroups")]
    [Tags("Master Data")]
    public class ItemGroupsController : BaseODataController
    {
        private readonly IItemGroupsRepository _itemGroupsService;

        public ItemGroupsController(IItemGroupsRepository itemGroupsService)
        {
            _itemGroupsService = itemGroupsService;
        }

        [HttpGet]
        public ActionResult<IQueryable<BeasBusiness.Models.Item.ItemGroup.ItemGroupDto>> Get()
        {
            return Ok(_itemGroupsService.Get());
        }
    }
}
