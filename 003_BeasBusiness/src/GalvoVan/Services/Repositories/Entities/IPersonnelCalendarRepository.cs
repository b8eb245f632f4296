/*
 * Returns calendar day DTOs for one persId between the from and to dates.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelCalendarRepository
{
    Task<List<PersonnelCalendarDayDto>> GetDaysAsync(
        string persId, DateTime from, DateTime to);
}
