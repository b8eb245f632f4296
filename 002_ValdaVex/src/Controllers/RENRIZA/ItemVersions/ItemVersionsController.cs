/*
 * Serves read-only lookups of item versions under a Read requirement on `items`, and both
 * endpoints build on the single queryable returned by the injected repository's Get.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.ItemVersions;

/// <summary>
/// RENRIZA ItemVersions controller — dynamic ERP enforcement: all endpoints require ≥ Read on permission key 'items'.
/// </summary>
[Route("api/renriza/ItemVersions")]
[Tags("Item Versions")]
[RequirePermission("items", AccessLevel.Read)]
public class ItemVersionsController(IItemVersionsRepository itemVersionsService) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemVersionDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ItemVersionDto>> Get()
        => Ok(itemVersionsService.Get());

    [HttpGet("{keyItemCode}/{keyVersion}")]
    [ProducesResponseType(typeof(ItemVersionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<ItemVersionDto> Get([FromRoute] string keyItemCode, [FromRoute] string keyVersion)
    {
        // AsNoTracking keeps the row out of the change tracker because it is only read. The row
        // must match both item code and version exactly, and FirstOrDefault runs the query
        // synchronously and takes the first match.
        var result = itemVersionsService.Get()
            .AsNoTracking()
            .Where(x => x.ItemCode == keyItemCode && x.Version == keyVersion)
            .FirstOrDefault();

        // A miss passes the entity label and both keys positionally, rather than as named pairs as
        // the other controllers here do.
        if (result == null)
            return RENRIZANotFound("ITEM_VERSION", keyItemCode, keyVersion);

        return Ok(result);
    }
}
