using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Master-data navigation for Reservation Lines — prev/next traversal
/// over the listed lines via the line-keyed composite identity
/// ("DocEntry-LineNumber"). This controller walks the composite key with
/// EF-translatable predicates on the projected DocEntry/LineNumber columns.
/// Gated by the reservation-lines read permission.
/// </summary>
[ApiController]
[Route("api/system/navigation/reservations")]
[Tags("Navigation")]
[RequirePermission("reservation-lines", AccessLevel.Read)]
public class ReservationsNavigationController : ControllerBase
{
    /// <summary>
    /// Only warehouse (S) and inflow (P) reservation lines are navigable;
    /// all other types are excluded.
    /// </summary>
    private const string WarehouseReservation = "S";
    /// <summary>
    /// Only types S and P pass the Listed filter; adding a type here alone has no effect unless
    /// Listed also compares against it.
    /// </summary>
    private const string InflowReservation = "P";

    private readonly IReservationsRepository reservationsService;

    public ReservationsNavigationController(IReservationsRepository reservationsService)
    {
        this.reservationsService = reservationsService;
    }

    /// <summary>The first navigable line's composite key.</summary>
    [HttpGet("first")]
    [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<NavigationKeyResponse> GetFirst()
    {
        // Ordering by DocEntry then LineNumber must stay identical across all four endpoints, or
        // first/last would disagree with the prev/next steps.
        var line = Listed()
            .OrderBy(x => x.DocEntry)
            .ThenBy(x => x.LineNumber)
            .Select(x => new LineKey(x.DocEntry, x.LineNumber))
            .FirstOrDefault();

        var key = KeyOf(line);
        // An empty navigable set gives no line, so first and last answer 404 while previous and
        // next echo the key back.
        return key != null ? Ok(new NavigationKeyResponse(key)) : NotFound();
    }

    [HttpGet("last")]
    [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<NavigationKeyResponse> GetLast()
    {
        var line = Listed()
            .OrderByDescending(x => x.DocEntry)
            .ThenByDescending(x => x.LineNumber)
            .Select(x => new LineKey(x.DocEntry, x.LineNumber))
            .FirstOrDefault();

        var key = KeyOf(line);
        return key != null ? Ok(new NavigationKeyResponse(key)) : NotFound();
    }

    [HttpGet("previous")]
    [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public ActionResult<NavigationKeyResponse> GetPrevious([FromQuery] string key)
    {
        // Parsing runs before any query, so a malformed key throws before the database is touched.
        var (docEntry, lineNumber) = ParseKey(key);

        var line = Listed()
            .Where(x => x.DocEntry < docEntry || (x.DocEntry == docEntry && x.LineNumber < lineNumber))
            .OrderByDescending(x => x.DocEntry)
            .ThenByDescending(x => x.LineNumber)
            .Select(x => new LineKey(x.DocEntry, x.LineNumber))
            .FirstOrDefault();

        // No previous line: repeat the current key.
        return Ok(new NavigationKeyResponse(KeyOf(line) ?? key));
    }

    [HttpGet("next")]
    [ProducesResponseType(typeof(NavigationKeyResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public ActionResult<NavigationKeyResponse> GetNext([FromQuery] string key)
    {
        var (docEntry, lineNumber) = ParseKey(key);

        var line = Listed()
            .Where(x => x.DocEntry > docEntry || (x.DocEntry == docEntry && x.LineNumber > lineNumber))
            .OrderBy(x => x.DocEntry)
            .ThenBy(x => x.LineNumber)
            .Select(x => new LineKey(x.DocEntry, x.LineNumber))
            .FirstOrDefault();

        // No next line: repeat the current key (see GetPrevious).
        return Ok(new NavigationKeyResponse(KeyOf(line) ?? key));
    }

    /// <summary>
    /// The navigable line set: warehouse/inflow reservation types.
    /// </summary>
    private IQueryable<ReservationDto> Listed() =>
        reservationsService.Get().Where(x => x.ReservationType == WarehouseReservation ||
                                             x.ReservationType == InflowReservation);

    /// <summary>
    /// Renders "{DocEntry}-{LineNumber}", e.g. DocEntry 1042 and line 3 give "1042-3"; ParseKey
    /// must accept exactly this shape, so both change together.
    /// </summary>
    private static string? KeyOf(LineKey? line) =>
        line != null ? $"{line.DocEntry}-{line.LineNumber}" : null;

    /// <summary>
    /// Parses the "{DocEntry}-{LineNumber}" composite identity. Throws
    /// ArgumentException for a malformed key.
    /// </summary>
    private static (int docEntry, int lineNumber) ParseKey(string key)
    {
        // A null key becomes an empty string, which splits into one part and so fails the length
        // check with an ArgumentException instead of a null dereference.
        var parts = (key ?? "").Split('-');
        // Exactly two parts are required, so a key with a leading minus sign such as "-5-2" splits
        // into three parts and is rejected.
        if (parts.Length != 2 ||
            !int.TryParse(parts[0], out var docEntry) ||
            !int.TryParse(parts[1], out var lineNumber))
        {
            throw new ArgumentException("Invalid key format. Expected 'DocEntry-LineNumber'.");
        }

        return (docEntry, lineNumber);
    }

    /// <summary>
    /// Projection-only EF target for the walk: only DocEntry/LineNumber
    /// are needed, so the full reservation dto is not materialized.
    /// </summary>
    private sealed record LineKey(int DocEntry, int LineNumber);
}
