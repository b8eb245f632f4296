/*
 * Provides first, last, previous and next navigation over the lines of one warehouse rule, chosen
 * by the code and type query values. Every request rebuilds the ordered list of line ids through
 * OrderedKeys. The endpoint then picks an entry by position and wraps it as a string key via
 * KeyResponse.
 */
using BeasBusiness.Services.Repositories.Entities;
using System.Globalization;

namespace ValdaVex.Controllers.System.Navigation;

[ApiController]
[Route("api/system/navigation/warehouse-rule-lines")]
[Tags("Navigation")]
public class WarehouseRuleLinesNavigationController : ControllerBase
{
    private readonly IWarehouseRuleLinesRepository warehouseRuleLinesService;

    public WarehouseRuleLinesNavigationController(IWarehouseRuleLinesRepository warehouseRuleLinesService)
    {
        this.warehouseRuleLinesService = warehouseRuleLinesService;
    }

    [HttpGet("first")]
    [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<NavigationKeyResponse> GetFirst([FromQuery] string code, [FromQuery] string type)
    {
        var ordered = OrderedKeys(code, type);

        // An empty list means no lines match code and type, which gives 404.
        return ordered.Count == 0 ? NotFound() : Ok(KeyResponse(ordered[0]));
    }

    [HttpGet("last")]
    [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<NavigationKeyResponse> GetLast([FromQuery] string code, [FromQuery] string type)
    {
        var ordered = OrderedKeys(code, type);

        return ordered.Count == 0 ? NotFound() : Ok(KeyResponse(ordered[^1]));
    }

    [HttpGet("previous")]
    [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
    public ActionResult<NavigationKeyResponse> GetPrevious([FromQuery] string key, [FromQuery] string code, [FromQuery] string type)
    {
        var ordered = OrderedKeys(code, type);
        var index = ordered.IndexOf(ParseKey(key));
        // The first line (index 0) and an unknown key (-1) both return 200 with a null key. With
        // ordered [7, 5, 3], key "5" gives "7".
        return Ok(KeyResponse(index <= 0 ? null : ordered[index - 1]));
    }

    [HttpGet("next")]
    [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
    public ActionResult<NavigationKeyResponse> GetNext([FromQuery] string key, [FromQuery] string code, [FromQuery] string type)
    {
        var ordered = OrderedKeys(code, type);
        var index = ordered.IndexOf(ParseKey(key));
        // An unknown key or the last line gives a null key. With [7, 5, 3], key "5" gives "3" and
        // key "3" gives null.
        return Ok(KeyResponse(index < 0 || index >= ordered.Count - 1 ? null : ordered[index + 1]));
    }

    private List<int> OrderedKeys(string code, string type)
    {
        // The filter and projection run on the repository query before ToList, and the sorting
        // runs in memory. Lines with a SortId come first in SortId order, then lines without one,
        // and LineId breaks ties. For example, (LineId 5, SortId 2), (3, null) and (7, 1) order as
        // 7, 5, 3.
        return warehouseRuleLinesService.Get()
            .Where(x => x.Code == code && x.Type == type)
            .Select(x => new { SortId = x.SortId, LineId = x.LineId })
            .ToList()
            .OrderBy(x => x.SortId.HasValue ? 0 : 1)
            .ThenBy(x => x.SortId)
            .ThenBy(x => x.LineId)
            .Select(x => x.LineId)
            .ToList();
    }

    private static int ParseKey(string key)
    {
        // Accepts integer text in invariant culture, such as "12" or "-4". Input like "1.5" or ""
        // raises ArgumentException.
        if (!int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
        {
            throw new ArgumentException("Invalid key format. Expected the numeric line id.");
        }

        return parsed;
    }

    private static NavigationKeyResponse KeyResponse(int? key) => new(key?.ToString(CultureInfo.InvariantCulture));
}
