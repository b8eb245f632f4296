using BeasBusiness.Models;
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for absence records (<c>DC_Fehltage</c>) and the business-day
/// arithmetic that depends on the constructed rosters.
/// </summary>
public interface IAbsenceRepository
{
    /// <summary>
    /// Returns a materialised list, not a queryable. Any filtering beyond the person happens in
    /// memory after the whole set is loaded.
    /// </summary>
    Task<List<AbsenceDto>> GetByPersonAsync(string persId);
    /// <summary>
    /// The absence key is an int, while attendance bookings use a double key. Don't share key
    /// handling between the two repositories.
    /// </summary>
    Task<AbsenceDto?> GetByKeyAsync(int buchNrId);
    /// <summary>
    /// Create and update take the acting user from the caller on every call.
    /// </summary>
    Task<AbsenceDto> CreateAsync(AbsenceDto dto, string currentUser);
    Task<AbsenceDto> UpdateAsync(int buchNrId, AbsenceDto dto, string currentUser);
    /// <summary>
    /// Delete takes no user, unlike create and update.
    /// </summary>
    Task DeleteAsync(int buchNrId);

    // ------- Workday arithmetic (customer-specific, config-gated) -------

    /// <summary>
    /// Count workdays in the inclusive date range <paramref name="from"/>..<paramref name="to"/>.
    /// </summary>
    /// <remarks>
    /// Incomplete — a direct port of the legacy reference implementation, which is itself
    /// unfinished. It counts networking days (no weekends) and never subtracts public
    /// holidays; the only person weighting it maintains is the first match from
    /// <c>B_Fehltage_Faktor</c> for (person, type), which is not the sum over the range.
    /// No EF context or request caller — the signature takes no DbContext or person.
    /// </remarks>
    Task<int> CountWorkdaysAsync(DateTime from, DateTime to);

    /// <summary>
    /// Walk work shifts (each shift's hours divided by the standard work time per day) from
    /// <paramref name="from"/> until <paramref name="workdays"/> distinct calendar days are
    /// covered. Returns <c>null</c> when <paramref name="workdays"/> is non-positive (the
    /// legacy gate) or the person has no shift that covers the walk in time — callers must
    /// surface that as a 400, not a 500.
    /// </summary>
    /// <remarks>
    /// Incomplete — a direct port of the legacy reference implementation, which is likewise
    /// unfinished (reachable only through <c>CountWorkdaysAsync</c>, which is unreachable
    /// over HTTP). Holidays are skipped without counting; note the ported limitation that a
    /// shift result lacking a <c>Date</c> returns that person immediately, leaving shifts not
    /// yet walked unchecked. No wire route — HTTP uses <c>GetRollDayAsync</c>'s endpoint.
    /// </remarks>
    Task<DateTime?> AddWorkdaysAsync(DateTime from, int workdays);
}
