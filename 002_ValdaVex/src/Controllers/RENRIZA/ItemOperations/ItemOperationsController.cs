/*
 * Serves item operations in two ways. One GET returns the repository's whole query. The other
 * looks up a single operation by its composite key of item code and position id. Both read through
 * the same injected repository. The keyed lookup reads without tracking and answers 404 when
 * nothing matches.
 */
using BeasBusiness.Models.Item.ItemOperation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.ItemOperations;

/// <summary>
/// Controller for accessing Item Operations
/// </summary>
[Route("api/renriza/ItemOperations")]
[Tags("Item Operations")]
public class ItemOperationsController : BaseODataController
{
    private readonly IItemOperationsRepository itemOperationsRepository;

    public ItemOperationsController(IItemOperationsRepository itemOperationsRepository)
    {
        this.itemOperationsRepository = itemOperationsRepository;
    }

    /// <summary>
    /// Get all Item Operations
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemOperationDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ItemOperationDto>> Get()
    {
        return Ok(itemOperationsRepository.Get());
    }

    /// <summary>
    /// Get a specific Item Operation by ItemCode and PositionId
    /// </summary>
    [HttpGet("{keyItemCode}/{keyPositionId}")]
    [ProducesResponseType(typeof(ItemOperationDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<ItemOperationDto> Get([FromRoute] string keyItemCode, [FromRoute] int keyPositionId)
    {
        // AsNoTracking keeps the returned entity out of the change tracker. FirstOrDefault yields
        // null when no row matches both keys. For example, item "A" with position 20 finds nothing
        // if only positions 10 and 30 exist.
        var result = itemOperationsRepository.Get()
            .AsNoTracking()
            .FirstOrDefault(x => x.ItemCode == keyItemCode && x.PositionId == keyPositionId);

        // A miss goes through the base-class helper, which is given the literal table name and
        // both route keys instead of a bare NotFound.
        if (result == null)
            return RENRIZANotFound("ITEM_ROUTING", keyItemCode, keyPositionId);

        return Ok(result);
    }
}
