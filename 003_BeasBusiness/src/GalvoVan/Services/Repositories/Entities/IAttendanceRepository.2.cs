using BeasBusiness.Models;
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for attendance records (<c>DC_Anwesenheit</c>) and the batch
/// recalculation over the own person master (<c>P_Stamp</c>).
/// </summary>
public interface IAttendanceRepository
{
    /// <summary>
    /// Returns a materialised list for one person, not a composable query.
    /// </summary>
    Task<List<AttendanceDto>> GetByPersonAsync(string persId);
    /// <summary>
    /// The booking number is a double. Pass the stored value through unchanged, because equality on
    /// a double holds only for the exact value.
    /// </summary>
    Task<AttendanceDto?> GetByKeyAsync(double buchNrId);
    Task<AttendanceDto> CreateAsync(AttendanceDto dto, string currentUser);
    Task<AttendanceDto> UpdateAsync(double buchNrId, AttendanceDto dto, string currentUser);
    /// <summary>
    /// Delete takes no user, unlike create and update.
    /// </summary>
    Task DeleteAsync(double buchNrId);

    /// <summary>
    /// Recalculate every active person's shifts over the date range.
    /// </summary>
    /// <returns>The number of persons recalculated.</returns>
    Task<int> RecalculateAsync(string persId, DateTime fromDate, DateTime toDate);

    /// <summary>
    /// Walk one person's start dates from <paramref name="fromDate"/> to
    /// <paramref name="toDate"/>, recalculating each date through
    /// <c>AttendanceRecalcService.RecalculatePersonAsync</c>.
    /// </summary>
    /// <remarks>
    /// Walks at most 31 dates and stops at the first date the recalc step or the save
    /// fails. The date is a <c>yyyyMMdd</c> integer with no date arithmetic — stepping
    /// past month or year ends literally increments the number, producing a nonexistent
    /// day, which the recalc step silently skips (it returns without throwing, no
    /// holidays needed, no nearest-boundary lookup).
    /// </remarks>
    /// <returns>The number of start dates walked.</returns>
    Task<int> RecalculatePersonAsync(string persId, DateTime fromDate, DateTime toDate);
}
