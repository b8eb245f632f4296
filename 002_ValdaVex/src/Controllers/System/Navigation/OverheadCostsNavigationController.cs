/*
 * Serves first, last, previous and next BuchNrId keys for overhead cost rows, optionally limited
 * to one schema. Every endpoint rebuilds the full ordered key list through OrderedKeys and then
 * picks a position in it. Previous and next find the caller's key with ParseKey and IndexOf, and
 * KeyResponse turns each result into an invariant-culture string.
 */
using System.Globalization;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using Microsoft.AspNetCore.OData.Routing;
using Microsoft.AspNetCore.OData;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.OverheadCost;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by OverheadCosts key (BuchNrId).
/// </summary>
[ApiController]
[Route("api/system/navigation/overhead-costs")]
[Tags("Navigation")]
public class OverheadCostsNavigationController : ControllerBase
{
    private readonly IOverheadCostsRepository overheadCostsService;

    public OverheadCostsNavigationController(IOverheadCostsRepository overheadCostsService)
    {
        this.overheadCostsService = overheadCostsService;
    }

    [HttpGet("first")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetFirst([FromQuery] string? schemaId = null)
    {
        var keys = OrderedKeys(schemaId);
        // An empty list, for example from an unknown schemaId, gives 404 instead of a null key.
        return keys.Count == 0 ? (ActionResult<NavigationKeyResponse>)NotFound() : (ActionResult<NavigationKeyResponse>)Ok(KeyResponse(keys[0]));
    }

    [HttpGet("last")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetLast([FromQuery] string? schemaId = null)
    {
        var keys = OrderedKeys(schemaId);
        return keys.Count == 0 ? (ActionResult<NavigationKeyResponse>)NotFound() : (ActionResult<NavigationKeyResponse>)Ok(KeyResponse(keys[^1]));
    }

    [HttpGet("previous")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    public ActionResult<NavigationKeyResponse> GetPrevious([FromQuery] string key, [FromQuery] string? schemaId = null)
    {
        var keys = OrderedKeys(schemaId);
        // IndexOf returns -1 when the key is absent, and the first match if a BuchNrId appears
        // twice.
        var currentIndex = keys.IndexOf(ParseKey(key));
        // Index 0 and index -1 both give a null key with 200, so the first row and an unknown key
        // look the same to the caller.
        return Ok(KeyResponse(currentIndex > 0 ? keys[currentIndex - 1] : null));
    }

    [HttpGet("next")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    public ActionResult<NavigationKeyResponse> GetNext([FromQuery] string key, [FromQuery] string? schemaId = null)
    {
        var keys = OrderedKeys(schemaId);
        var currentIndex = keys.IndexOf(ParseKey(key));
        // With keys [5, 3, 9], next of 3 finds index 1 and returns 9; next of 9 sits at Count - 1
        // and returns null.
        return Ok(KeyResponse(currentIndex >= 0 && currentIndex < keys.Count - 1 ? keys[currentIndex + 1] : null));
    }

    private List<int> OrderedKeys(string? schemaId)
    {
        // A blank or whitespace schemaId means no filter; otherwise surrounding spaces are removed
        // before the equality test.
        var schema = string.IsNullOrWhiteSpace(schemaId) ? null : schemaId.Trim();
        var query = schema is null ? overheadCostsService.Get() : overheadCostsService.Get().Where(x => x.SchemaId == schema);

        // Sorting by SchemaId happens before ToList, and the rest runs in memory. GroupBy keeps
        // groups in first-seen order, so schemas stay sorted. Within a schema, rows without a
        // SortOrder go last, then rows sort by SortOrder, then by BuchNrId: (2, id 7), (null, id
        // 1) and (1, id 4) give 4, 7, 1.
        return query.OrderBy(x => x.SchemaId)
            .Select(x => new { x.SchemaId, x.SortOrder, x.BuchNrId })
            .ToList()
            .GroupBy(x => x.SchemaId)
            .SelectMany(group => group.OrderBy(x => x.SortOrder == null ? 1 : 0).ThenBy(x => x.SortOrder).ThenBy(x => x.BuchNrId))
            .Select(x => x.BuchNrId)
            .ToList();
    }

    /// <summary>
    /// Accepts an optional sign and surrounding whitespace; text that isn't an int, including
    /// values outside the int range, throws ArgumentException.
    /// </summary>
    private static int ParseKey(string key) => int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
        ? value
        : throw new ArgumentException("Invalid key format. Expected the numeric BuchNrId.");

    private static NavigationKeyResponse KeyResponse(int? key) =>
        new(key?.ToString(CultureInfo.InvariantCulture));
}
