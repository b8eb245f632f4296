/*
 * Provides first, last, previous and next navigation over work order positions, keyed by the pair
 * DocEntry and LineNumber. Each action orders the repository query by DocEntry and then
 * LineNumber, projects only those two columns and takes the first row. It returns that row as a
 * 'DocEntry-LineNumber' key string, or 404 when no row qualifies. Previous and next first parse
 * the incoming key with TryParseKey and answer 400 when parsing fails.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

[ApiController]
[Route("api/system/navigation/work-order-positions")]
[Tags("Navigation")]
public class WorkOrderPositionsNavigationController : ControllerBase
{
    private readonly IWorkOrderPositionsRepository workOrderPositionsService;

    public WorkOrderPositionsNavigationController(IWorkOrderPositionsRepository workOrderPositionsService)
    {
        this.workOrderPositionsService = workOrderPositionsService;
    }

    [HttpGet("first")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetFirst()
    {
        // Ascending order on both parts puts the lowest DocEntry first and, within it, the lowest
        // LineNumber.
        var item = workOrderPositionsService.Get()
            .OrderBy(x => x.DocEntry).ThenBy(x => x.LineNumber)
            .Select(x => new { x.DocEntry, x.LineNumber })
            .FirstOrDefault();
        return item != null ? Ok(new NavigationKeyResponse($"{item.DocEntry}-{item.LineNumber}")) : NotFound();
    }

    [HttpGet("last")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetLast()
    {
        var item = workOrderPositionsService.Get()
            .OrderByDescending(x => x.DocEntry).ThenByDescending(x => x.LineNumber)
            .Select(x => new { x.DocEntry, x.LineNumber })
            .FirstOrDefault();
        return item != null ? Ok(new NavigationKeyResponse($"{item.DocEntry}-{item.LineNumber}")) : NotFound();
    }

    [HttpGet("previous")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetPrevious([FromQuery] string key)
    {
        if (!TryParseKey(key, out int docEntry, out int lineNumber))
            return BadRequest("Invalid key format. Expected 'DocEntry-LineNumber'.");

        var item = workOrderPositionsService.Get()
            .Where(x => x.DocEntry < docEntry || (x.DocEntry == docEntry && x.LineNumber < lineNumber))
            .OrderByDescending(x => x.DocEntry).ThenByDescending(x => x.LineNumber)
            .Select(x => new { x.DocEntry, x.LineNumber })
            .FirstOrDefault();
        return item != null ? Ok(new NavigationKeyResponse($"{item.DocEntry}-{item.LineNumber}")) : NotFound();
    }

    [HttpGet("next")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetNext([FromQuery] string key)
    {
        if (!TryParseKey(key, out int docEntry, out int lineNumber))
            return BadRequest("Invalid key format. Expected 'DocEntry-LineNumber'.");

        var item = workOrderPositionsService.Get()
            .Where(x => x.DocEntry > docEntry || (x.DocEntry == docEntry && x.LineNumber > lineNumber))
            .OrderBy(x => x.DocEntry).ThenBy(x => x.LineNumber)
            .Select(x => new { x.DocEntry, x.LineNumber })
            .FirstOrDefault();
        return item != null ? Ok(new NavigationKeyResponse($"{item.DocEntry}-{item.LineNumber}")) : NotFound();
    }

    private static bool TryParseKey(string key, out int docEntry, out int lineNumber)
    {
        docEntry = 0;
        lineNumber = 0;
        // Exactly two dash-separated integers are accepted, so a negative value like '-5-1' splits
        // into three parts and fails. On failure docEntry may already hold a parsed number, but
        // callers return 400 without reading it.
        var parts = key.Split('-');
        return parts.Length == 2 && int.TryParse(parts[0], out docEntry) && int.TryParse(parts[1], out lineNumber);
    }
}
