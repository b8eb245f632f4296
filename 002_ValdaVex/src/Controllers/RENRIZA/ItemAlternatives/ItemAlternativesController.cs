/*
 * Serves item alternatives read-only through a single GET at api/renriza/ItemAlternatives that
 * returns whatever the repository's Get yields. The class attribute ties access to the
 * "mrp-scenarios" permission at View level rather than to an item permission.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.ItemAlternative;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemAlternatives;

/// <summary>
/// Read-only controller for Item Alternatives - items that can replace other items
/// </summary>
[Route("api/renriza/ItemAlternatives")]
[Tags("MRP Results")]
[RequirePermission("mrp-scenarios", AccessLevel.View)]
public class ItemAlternativesController : BaseODataController
{
    /// <summary>
    /// Holds the repository despite its service-style name. It is set once in the constructor and
    /// only read afterward.
    /// </summary>
    private readonly IItemAlternativesRepository itemAlternativesService;

    public ItemAlternativesController(IItemAlternativesRepository itemAlternativesService)
    {
        this.itemAlternativesService = itemAlternativesService;
    }

    /// <summary>
    /// Get all item alternatives
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemAlternativeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ItemAlternativeDto>> Get()
    {
        return Ok(itemAlternativesService.Get());
    }
}
