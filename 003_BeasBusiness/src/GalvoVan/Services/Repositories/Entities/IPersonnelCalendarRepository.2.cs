/*
 * Returns the calendar days of one person between the two given dates.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelCalendarRepository
{
    Task<List<PersonnelCalendarDayDto>> GetDaysAsync(string persId, DateTime from, DateTime to);
}
