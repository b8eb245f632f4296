/*
 * Builds a per-day calendar for one person over an inclusive date window by merging roster day
 * rows with absence periods. GetDaysAsync turns the roster rows into one entry per date. It then
 * walks each absence that overlaps the window, clipped to the window, and returns the entries
 * sorted by date. The two query builders supply the trimmed-id filters that GetDaysAsync
 * materializes.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
namespace BeasBusiness.Services.Implementations.Entities.Personnel
{
    public class PersonnelCalendarService : IPersonnelCalendarRepository
    {
        private readonly BeasDbContext beasContext;

        public PersonnelCalendarService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<List<PersonnelCalendarDayDto>> GetDaysAsync(string persId, DateTime from, DateTime to)
        {
            var trimmed = persId.Trim();
            // Time of day is dropped from both bounds; a reversed window returns an empty list
            // without querying.
            var lo = from.Date;
            var hi = to.Date;
            if (hi < lo)
            {
                return new List<PersonnelCalendarDayDto>();
            }
            var timeRows = await BuildRosterQuery(trimmed, lo, hi).ToListAsync();
            // ToDictionary throws if two roster rows map to the same date.
            var days = new Dictionary<DateTime, PersonnelCalendarDayDto>(timeRows.Select(PersonnelCalendarDayMapper.ToDto).ToDictionary(d => d.Date));

            // Absences: overlay each overlapping period onto its portion of the window; a reason
            // replaces the absence of an existing day, and missing days are added.
            var absences = await BuildAbsenceOverlapQuery(trimmed, lo, hi).ToListAsync();
            foreach (AbsenceTimeDB absence in absences)
            {
                // A blank reason becomes null, so it keeps an existing day's AbsenceId but still
                // adds missing days with no absence id.
                var reason = string.IsNullOrWhiteSpace(absence.AbsenceReasonId) ? null : absence.AbsenceReasonId.Trim();
                // Clipping example: an absence from the 3rd to the 10th with a window of the 5th
                // to the 7th yields the 5th, 6th and 7th.
                var segmentStart = absence.Von!.Value.Date < lo ? lo : absence.Von.Value.Date;
                var segmentEnd = absence.Bis!.Value.Date > hi ? hi : absence.Bis.Value.Date;
                for (var day = segmentStart; day <= segmentEnd; day = day.AddDays(1))
                {
                    if (days.TryGetValue(day, out var cell))
                    {
                        // When absences overlap, a later one in query order overwrites an earlier
                        // reason for the same day.
                        cell.AbsenceId = reason ?? cell.AbsenceId;
                    }
                    else
                    {
                        days[day] = new PersonnelCalendarDayDto { Date = day, AbsenceId = reason };
                    }
                }
            }
            return [.. days.Values.OrderBy(d => d.Date)];
        }

        internal IQueryable<PersonnelDayTimeDB> BuildRosterQuery(string trimmedPersId, DateTime lo, DateTime hi)
        {
            return beasContext.PersonnelDayTimes.AsNoTracking()
                .Where(x => x.PersId.Trim() == trimmedPersId && x.DateId >= lo && x.DateId <= hi);
        }

        internal IQueryable<AbsenceTimeDB> BuildAbsenceOverlapQuery(string trimmedPersId, DateTime lo, DateTime hi)
        {
            // The overlap test also keeps periods that only touch the window edges. Rows with a
            // null Von or Bis are excluded, which the null-forgiving reads in GetDaysAsync rely
            // on.
            return beasContext.AbsenceTimes.AsNoTracking()
                .Where(x => x.PersId != null && x.PersId.Trim() == trimmedPersId
                         && x.Von != null && x.Bis != null
                         && x.Von <= hi && x.Bis >= lo);
        }
    }
}
