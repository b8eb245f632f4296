using GalvoVan.Models.Personnel;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Returns calendar days of one person between the two dates.
/// </summary>
public interface IPersonnelCalendarRepository
{
    Task<List<PersonnelCalendarDayDto>> GetDaysAsync(
        string persId, DateTime from, DateTime to);
}
