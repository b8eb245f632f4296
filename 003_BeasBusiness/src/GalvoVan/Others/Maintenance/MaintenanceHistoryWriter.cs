using BeasBusiness.Data;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.Maintenance
{
    // Appends one row to the maintenance history: the next history counter for the
    // order (over saved and not yet saved rows), then the record itself.
    //
    //  - remarks: history note, clipped to RemarksMaxLength characters.
    //  - currentUser: user code written as creator and modifier.
    internal static class MaintenanceHistoryWriter
    {
        private const int RemarksMaxLength = 200;

        public static async Task AddAsync(
            BeasDbContext beasContext,
            int maintenanceNumber,
            string? planId,
            int docEntry,
            int historyType,
            int documentNumber,
            string remarks,
            string currentUser)
        {
            // The database max alone misses rows added to this context but not yet saved, so two
            // calls before SaveChanges would reuse a counter; the nullable cast makes an order
            // with no rows give 0, not throw.
            int savedMax = await beasContext.MaintenanceHistories
                .Where(x => x.MaintenanceNumber == maintenanceNumber)
                .MaxAsync(x => (int?)x.HistoryCounter) ?? 0;

            // Rows already tracked but unsaved; with one saved row at 3 and one pending at 4, the
            // new row gets 5.
            int localMax = beasContext.MaintenanceHistories.Local
                .Where(x => x.MaintenanceNumber == maintenanceNumber)
                .Select(x => x.HistoryCounter)
                .DefaultIfEmpty(0)
                .Max();

            // One timestamp read so event, created and modified times and ToDate all agree.
            DateTime now = DateTime.Now;

            beasContext.MaintenanceHistories.Add(new MaintenanceHistoryDB
            {
                MaintenanceNumber = maintenanceNumber,
                HistoryCounter = Math.Max(savedMax, localMax) + 1,
                PlanId = planId,
                DocEntry = docEntry,
                HistoryType = historyType,
                DocumentNumber = documentNumber,
                EventTimestamp = now,
                ToDate = now.Date,
                Remarks = remarks.Length <= RemarksMaxLength
                    ? remarks
                    : remarks[..RemarksMaxLength],
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            });
        }
    }
}
