/*
 * Blocks a change for one person when any month touched by the given dates is marked locked in the
 * monthly figures. It checks each distinct month in turn and throws on the first locked one found.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.MonthlyFigures;
using Microsoft.EntityFrameworkCore;
namespace BeasBusiness.Services.Implementations.Entities.Personnel
{
    // Shared guard: a month locked via monthly figures rejects changes for that person.
    internal static class PayrollLockGuard
    {
        public static async Task EnsureNotLockedAsync(BeasDbContext beasContext, string persId, params DateTime?[] dates)
        {
            var trimmed = persId.Trim();
            // Null dates are skipped, and each date is folded to day 1 of its month, so the 5th
            // and the 28th of one month give a single check. With no non-null dates, nothing is
            // queried.
            var months = dates.Where(d => d.HasValue)
                              .Select(d => new DateTime(d!.Value.Year, d.Value.Month, 1))
                              .Distinct()
                              .ToList();
            foreach (var month in months)
            {
                // PersId is trimmed on both sides so padded stored keys still match. Only Locked
                // == 1 counts as locked.
                bool locked = await beasContext.MonthlyFigures.AsNoTracking()
                    .AnyAsync(m => m.PersId.Trim() == trimmed
                                && m.Jahr == month.Year
                                && m.Monat == month.Month
                                && m.Locked == 1);
                if (locked)
                {
                    throw new InvalidOperationException(
                        $"Changes for personnel '{trimmed}' are locked for {month:yyyy-MM}; release the lock via the person's Monthly values.");
                }
            }
        }
    }
}
