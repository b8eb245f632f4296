/*
 * Exposes item price lists read-only through a single GET that returns the repository's query of
 * ItemPriceListDto, gated by Read access to "items".
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Item.ItemPriceList;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemPriceLists;

[Route("api/renriza/ItemPriceLists")]
[Tags("Items")]
[RequirePermission("items", AccessLevel.Read)] // Read = 1
public class ItemPriceListsController : BaseODataController
{
    /// <summary>
    /// The repository is supplied through the constructor by dependency injection.
    /// </summary>
    private readonly IItemPriceListsRepository itemPriceListsService;

    public ItemPriceListsController(IItemPriceListsRepository itemPriceListsService)
    {
        this.itemPriceListsService = itemPriceListsService;
    }

    /// <summary>
    /// The query is returned inside Ok without being enumerated here, so it runs only when the
    /// response is written.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemPriceListDto>), 200)]
    public ActionResult<IQueryable<ItemPriceListDto>> Get()
        => Ok(itemPriceListsService.Get());
}
