/*
 * Read-only GET of item prices as an ItemPriceDto query, gated by Read access to "mrp-scenarios"
 * rather than "items" and listed under the MRP Results tag.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.ItemPrice;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
namespace ValdaVex.Controllers.RENRIZA.ItemPrices;

[Route("api/renriza/ItemPrices")]
[Tags("MRP Results")]
[RequirePermission("mrp-scenarios", AccessLevel.Read)] // Read = 1
public class ItemPricesController : BaseODataController
{
    private readonly IItemPricesRepository itemPricesService;

    public ItemPricesController(IItemPricesRepository itemPricesService)
    {
        this.itemPricesService = itemPricesService;
    }

    /// <summary>
    /// The repository query goes back inside Ok unenumerated, so it runs only when the response is
    /// written.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemPriceDto>), 200)]
    public ActionResult<IQueryable<ItemPriceDto>> Get()
        => Ok(itemPricesService.Get());
}
