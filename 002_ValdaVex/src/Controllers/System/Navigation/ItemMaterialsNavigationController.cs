using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigationscontroller für Artikelstoffpositionen.
/// </summary>
[ApiController]
[Route("api/system/navigation/item-materials/{itemCode}")]
[Tags("Navigation")]
public class ItemMaterialsNavigationController : ControllerBase
{
    /// <summary>
    /// Standalone controller, not derived from the base class, because navigation is scoped to the
    /// itemCode route segment and each step returns only a PositionId.
    /// </summary>
    private readonly IItemMaterialsRepository itemMaterialsRepository;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="ItemMaterialsNavigationController"/>.
    /// </summary>
    /// <param name="itemMaterialsRepository">Repository für die Verwaltung von Artikelstoffpositionen.</param>
    public ItemMaterialsNavigationController(IItemMaterialsRepository itemMaterialsRepository)
    {
        // Every action filters this repository's query by itemCode, so positions of other items
        // never appear in a result.
        this.itemMaterialsRepository = itemMaterialsRepository;
    }

    /// <summary>
    /// Liefert die erste <see cref="ItemMaterialDto.PositionId"/> für den angeforderten Artikel.
    /// </summary>
    /// <param name="itemCode">Artikelcode.</param>
    /// <returns>Slot-Navigationsdaten.</returns>
    [HttpGet("first")]
    [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationPositionResponse> GetFirst([FromRoute] string itemCode)
    {
        // The cast to int? lets FirstOrDefault return null when the item has no positions; without
        // it the result would be 0, which cannot be told apart from a real PositionId of 0.
        var positionId = itemMaterialsRepository.Get()
            .Where(x => x.ItemCode == itemCode)
            .OrderBy(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        // null means the item has no material positions at all, and the action answers 404.
        return positionId.HasValue ? Ok(new NavigationPositionResponse(positionId.Value)) : NotFound();
    }

    /// <summary>
    /// Liefert die letzte <see cref="ItemMaterialDto.PositionId"/> für den angeforderten Artikel.
    /// </summary>
    /// <param name="itemCode">Artikelcode.</param>
    /// <returns>Slot-Navigationsdaten.</returns>
    [HttpGet("last")]
    [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationPositionResponse> GetLast([FromRoute] string itemCode)
    {
        // Same query as GetFirst but sorted descending, so the highest PositionId comes first.
        var positionId = itemMaterialsRepository.Get()
            .Where(x => x.ItemCode == itemCode)
            .OrderByDescending(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        // 404 only when the item has no positions; with a single position, first and last return
        // the same id.
        return positionId.HasValue ? Ok(new NavigationPositionResponse(positionId.Value)) : NotFound();
    }

    /// <summary>
    /// Liefert das vorhergehende <see cref="ItemMaterialDto.PositionId"/> für den angeforderten Artikel.
    /// </summary>
    /// <param name="itemCode">Artikelcode.</param>
    /// <param name="positionId">Position-ID.</param>
    /// <returns>Slot-Navigationsdaten.</returns>
    [HttpGet("previous/{positionId:int}")]
    [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationPositionResponse> GetPrevious([FromRoute] string itemCode, [FromRoute] int positionId)
    {
        // Strictly less than, so the given id itself is excluded and the id does not have to
        // exist. For positions 10, 20, 30, previous/25 and previous/20 both give 10.
        var previousPosition = itemMaterialsRepository.Get()
            .Where(x => x.ItemCode == itemCode && x.PositionId < positionId)
            .OrderByDescending(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        // 404 when nothing lies below the given id, for example previous/10 with positions 10, 20
        // and 30. A non-integer id fails the :int route constraint before this action runs.
        return previousPosition.HasValue ? Ok(new NavigationPositionResponse(previousPosition.Value)) : NotFound();
    }

    /// <summary>
    /// Liefert das nächste <see cref="ItemMaterialDto.PositionId"/> für den angeforderten Artikel.
    /// </summary>
    /// <param name="itemCode">Artikelcode.</param>
    /// <param name="positionId">Position-ID.</param>
    /// <returns>Slot-Navigationsdaten.</returns>
    [HttpGet("next/{positionId:int}")]
    [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationPositionResponse> GetNext([FromRoute] string itemCode, [FromRoute] int positionId)
    {
        // Strictly greater than, ascending, so the nearest higher id wins. For positions 10, 20,
        // 30, next/10 gives 20 and next/15 also gives 20.
        var nextPosition = itemMaterialsRepository.Get()
            .Where(x => x.ItemCode == itemCode && x.PositionId > positionId)
            .OrderBy(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        // 404 at the end of the list, for example next/30 with positions 10, 20 and 30, and for an
        // unknown item code.
        return nextPosition.HasValue ? Ok(new NavigationPositionResponse(nextPosition.Value)) : NotFound();
    }
}

/// <summary>
/// Antwort für eine Navigationsposition innerhalb eines Artikels.
/// </summary>
/// <param name="PositionId">Eindeutige Position-ID innerhalb des Artikels.</param>
public record NavigationPositionResponse(
    int PositionId);
