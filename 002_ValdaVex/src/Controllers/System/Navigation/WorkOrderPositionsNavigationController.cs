using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for Work Order Positions entity.
/// Returns composite key using the standard '-' separator (DocEntry-LineNumber).
/// </summary>
[ApiController]
[Route("api/system/navigation/work-order-positions")]
[Tags("Navigation")]
public class WorkOrderPositionsNavigationController(
    IWorkOrderPositionsRepository workOrderPositionsService) : ControllerBase
{
    /// <summary>
    /// Gets the first work order position in a sequentially ordered list.
    /// Ordering: DocEntry ascending, then LineNumber ascending.
    /// </summary>
    [HttpGet("first")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetFirst()
    {
        // Positions are ordered by DocEntry first and LineNumber second, so every position of one
        // document sits together. GetLast, GetPrevious and GetNext must use this same order or
        // stepping will skip or repeat entries.
        var query = workOrderPositionsService
            .Get()
            .OrderBy(x => x.DocEntry)
            .ThenBy(x => x.LineNumber);

        // Only the two key columns are projected. A null result means the table is empty, which
        // returns 404.
        var firstPosition = query
            .Select(x => new { x.DocEntry, x.LineNumber })
            .FirstOrDefault();

        if (firstPosition != null)
            return Ok(new NavigationKeyResponse($"{firstPosition.DocEntry}-{firstPosition.LineNumber}"));

        return NotFound();
    }

    /// <summary>
    /// Gets the last work order position in a sequentially ordered list.
    /// Ordering: DocEntry descending, then LineNumber descending.
    /// </summary>
    [HttpGet("last")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationKeyResponse> GetLast()
    {
        // This is the mirror of GetFirst's order, so the first row here is the highest DocEntry
        // with its highest LineNumber.
        var query = workOrderPositionsService
            .Get()
            .OrderByDescending(x => x.DocEntry)
            .ThenByDescending(x => x.LineNumber);

        var lastPosition = query
            .Select(x => new { x.DocEntry, x.LineNumber })
            .FirstOrDefault();

        if (lastPosition != null)
            return Ok(new NavigationKeyResponse($"{lastPosition.DocEntry}-{lastPosition.LineNumber}"));

        return NotFound();
    }

    /// <summary>
    /// Gets the previous work order position (less than current key in sequential order).
    /// Key format: DocEntry-LineNumber
    /// </summary>
    [HttpGet("previous")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(400)]
    public ActionResult<NavigationKeyResponse> GetPrevious([FromQuery] string key)
    {
        // A key that does not parse is refused before any query runs.
        if (!TryParseKey(key, out var docEntry, out var lineNumber))
            throw new ArgumentException("Invalid key format. Expected 'DocEntry-LineNumber'.");

        // This is a lexicographic "less than" on (DocEntry, LineNumber). For key "10-3" it matches
        // 9-anything and 10-1 or 10-2, and the descending order picks the nearest one.
        var query = workOrderPositionsService
            .Get()
            .Where(x => x.DocEntry < docEntry ||
                       (x.DocEntry == docEntry && x.LineNumber < lineNumber))
            .OrderByDescending(x => x.DocEntry)
            .ThenByDescending(x => x.LineNumber);

        var previousPosition = query
            .Select(x => new { x.DocEntry, x.LineNumber })
            .FirstOrDefault();

        // When there is nothing before the current key, the response is 200 with a null key, not
        // 404, unlike GetFirst and GetLast.
        return Ok(new NavigationKeyResponse(previousPosition == null
            ? null
            : $"{previousPosition.DocEntry}-{previousPosition.LineNumber}"));
    }

    /// <summary>
    /// Gets the next work order position (greater than current key in sequential order).
    /// </summary>
    [HttpGet("next")]
    [ProducesResponseType(typeof(NavigationKeyResponse), 200)]
    [ProducesResponseType(400)]
    public ActionResult<NavigationKeyResponse> GetNext([FromQuery] string key)
    {
        if (!TryParseKey(key, out var docEntry, out var lineNumber))
            throw new ArgumentException("Invalid key format. Expected 'DocEntry-LineNumber'.");

        // This is a lexicographic "greater than" on (DocEntry, LineNumber). For "10-3" it matches
        // 10-4 and up, then 11-anything, and the ascending order picks the nearest one.
        var query = workOrderPositionsService
            .Get()
            .Where(x => x.DocEntry > docEntry ||
                       (x.DocEntry == docEntry && x.LineNumber > lineNumber))
            .OrderBy(x => x.DocEntry)
            .ThenBy(x => x.LineNumber);

        var nextPosition = query
            .Select(x => new { x.DocEntry, x.LineNumber })
            .FirstOrDefault();

        // A null key means the current position is already the last one.
        return Ok(new NavigationKeyResponse(nextPosition == null
            ? null
            : $"{nextPosition.DocEntry}-{nextPosition.LineNumber}"));
    }

    private static bool TryParseKey(string key, out int docEntry, out int lineNumber)
    {
        docEntry = 0;
        lineNumber = 0;

        // The key must split into exactly two parts. "123-4" gives 123 and 4. A negative number
        // such as "-5-1" splits into three parts and is refused.
        var parts = key.Split('-');
        return parts.Length == 2
            && int.TryParse(parts[0], out docEntry)
            && int.TryParse(parts[1], out lineNumber);
    }
}
