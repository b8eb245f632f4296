using System.Linq.Expressions;

using BeasBusiness.Data;
using BeasBusiness.Models.MonthlyFigures;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

/// <summary>
/// Payroll-lock guard: personnel-level writes may not change a payroll month that has
/// been locked (MonthlyFiguresDB.Locked == 1) — the lock is released via the person's
/// monthly figures.
/// </summary>
internal static class PayrollLockGuard
{
	internal static Expression<Func<MonthlyFiguresDB, bool>> LockedMonth(string trimmedPersId, int year, int month)
		=> m => m.PersId.Trim() == trimmedPersId && m.Jahr == year && m.Monat == month && m.Locked == 1;

	internal static Expression<Func<MonthlyFiguresDB, bool>> LockedMonthsOf(string trimmedPersId)
		=> m => m.PersId.Trim() == trimmedPersId && m.Locked == 1;

	/// <summary>
	/// Throws if any provided date's month is locked for the person. Null dates are skipped.
	/// </summary>
	public static async Task EnsureNotLockedAsync(BeasDbContext beasContext, string persId, params DateTime?[] dates)
	{
		var trimmed = persId.Trim();
		// Dates collapse to the first of their month, so several dates in one month cost a single
		// query.
		var months = dates.Where(d => d.HasValue)
			.Select(d => new DateTime(d!.Value.Year, d.Value.Month, 1))
			.Distinct()
			.ToList();

		foreach (var month in months)
		{
			// One query per distinct month; a date list with no values runs none and never throws.
			var locked = await beasContext.MonthlyFigures.AsNoTracking()
				.AnyAsync(LockedMonth(trimmed, month.Year, month.Month));
			if (locked)
			{
				throw new InvalidOperationException(
					$"Changes for personnel '{trimmed}' are locked for {month:yyyy-MM}; release the lock via the person's Monthly values.");
			}
		}
	}

	/// <summary>
	/// Locked (year, month) pairs of a person, read in one query.
	/// </summary>
	public static async Task<HashSet<(int Year, int Month)>> LockedMonthsAsync(BeasDbContext beasContext, string persId)
	{
		var trimmed = persId.Trim();
		var rows = await beasContext.MonthlyFigures.AsNoTracking()
			.Where(LockedMonthsOf(trimmed))
			.Select(m => new { m.Jahr, m.Monat })
			.ToListAsync();
		// Project to a set so callers can test many months without going back to the database.
		return rows.Select(m => (m.Jahr, m.Monat)).ToHashSet();
	}
}
