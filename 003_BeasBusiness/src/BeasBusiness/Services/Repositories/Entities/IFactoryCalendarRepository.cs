/*
 * Defines access to factory calendar days keyed by date and to whole calendar years: per-day
 * update, bulk capacity changes, listing existing years, previewing and creating a year, holiday
 * lookup, and reading and saving global calendar settings.
 */
using BeasBusiness.Models.Resource.FactoryCalendar;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IFactoryCalendarRepository
    {
        IQueryable<FactoryCalendarDto> Get();
        Task<FactoryCalendarDto> GetByKeyAsync(global::System.DateTime date);
        Task<FactoryCalendarDto> UpdateAsync(global::System.DateTime date, FactoryCalendarDto dto, string currentUser);
        Task<FactoryCalendarCapacityResultDto> SetCapacityAsync(FactoryCalendarCapacityRequestDto request, string currentUser);
        Task<List<FactoryCalendarYearDto>> GetYearsAsync();
        /// <summary>
        /// Synchronous and without an acting-user argument, unlike year creation; firstDayOfWeek
        /// and firstWeekAnchorDay are nullable, so a caller can leave them unset.
        /// </summary>
        FactoryCalendarYearPreviewDto PreviewYear(int year, int calendarSystem, int? firstDayOfWeek, int? firstWeekAnchorDay);
        /// <summary>
        /// Also synchronous: it needs only the year and returns a read-only holiday list.
        /// </summary>
        IReadOnlyList<FactoryCalendarHolidayDto> GetGermanHolidays(int year);
        Task<FactoryCalendarYearResultDto> CreateYearAsync(FactoryCalendarYearRequestDto request, string currentUser);
        Task<FactoryCalendarSettingsDto> GetSettingsAsync();
        Task<FactoryCalendarSettingsDto> SaveSettingsAsync(FactoryCalendarSettingsDto dto);
    }
}
