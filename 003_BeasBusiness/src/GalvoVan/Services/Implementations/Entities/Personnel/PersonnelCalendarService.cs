using System.Linq.Expressions;

using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

/// <summary>
/// Daily roster of a person for a date range (read-only). Composes the existing working
/// hours patterns with the absence bookings: for every day, the planned timestamps of its
/// (single) working hours row plus the absence reason of an absence booking covering the day.
/// Days without a plan but with an absence still get a (time-less) entry; days with
/// neither are omitted. One row per date.
/// </summary>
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
		var lo = from.Date;
		var hi = to.Date;
		if (hi < lo)
		{
			return new List<PersonnelCalendarDayDto>();
		}

		var scheduleDBs = await BuildRosterQuery(trimmed, lo, hi).ToListAsync();
		var days = scheduleDBs.Select(db => PersonnelCalendarDayMapper.ToDto(db))
			.ToDictionary(d => d.Date);

		var absenceDBs = await BuildAbsenceOverlapQuery(trimmed, lo, hi).ToListAsync();
		foreach (var absence in absenceDBs)
		{
			var reason = string.IsNullOrWhiteSpace(absence.AbsenceReasonId) ? null : absence.AbsenceReasonId.Trim();
			// Absences are clipped to the range so days outside it are never added.
			var first = absence.Von!.Value.Date < lo ? lo : absence.Von.Value.Date;
			var last = absence.Bis!.Value.Date > hi ? hi : absence.Bis.Value.Date;
			// Both ends are inclusive; a one-day absence has Von and Bis on the same date.
			for (var day = first; day <= last; day = day.AddDays(1))
			{
				if (days.TryGetValue(day, out var existing))
				{
					// A blank reason keeps whatever an earlier overlapping absence set; otherwise
					// the later one read wins.
					existing.AbsenceId = reason ?? existing.AbsenceId;
				}
				else
				{
					// Days with an absence but no plan get an entry without times.
					days[day] = new PersonnelCalendarDayDto { Date = day, AbsenceId = reason };
				}
			}
		}

		return days.Values.OrderBy(d => d.Date).ToList();
	}

	internal IQueryable<PersonnelDayTimeDB> BuildRosterQuery(string trimmedPersId, DateTime lo, DateTime hi)
		=> beasContext.PersonnelDayTimes.AsNoTracking()
			.Where(x => x.PersId.Trim() == trimmedPersId && x.DateId >= lo && x.DateId <= hi);

	internal IQueryable<AbsenceTimeDB> BuildAbsenceOverlapQuery(string trimmedPersId, DateTime lo, DateTime hi)
		=> beasContext.AbsenceTimes.AsNoTracking()
			.Where(x => x.PersId != null && x.PersId.Trim() == trimmedPersId
				&& x.Von != null && x.Bis != null && x.Von <= hi && x.Bis >= lo);
}
