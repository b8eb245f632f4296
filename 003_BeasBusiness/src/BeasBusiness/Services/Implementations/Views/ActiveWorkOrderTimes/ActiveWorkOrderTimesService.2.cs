/*
 * Counts and deletes work order time records through BeasDbContext: one method counts distinct
 * operators across the time stamps, and the other removes a stamp together with its matching
 * receipt.
 */
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace BeasBusiness.Services.Implementations.Views.ActiveWorkOrderTimes;

public class ActiveWorkOrderTimesService : IActiveWorkOrderTimesRepository
{
    private readonly BeasDbContext beasContext;

    public ActiveWorkOrderTimesService(
        BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<int> GetDistinctOperatorsCountAsync()
    {
        // Stamps without a PersonnelId are excluded, so only stamps with an operator set are
        // counted.
        return beasContext.WorkOrderTimeStamps
            .AsNoTracking()
            .Where(s => s.PersonnelId != null)
            .Select(s => s.PersonnelId!)
            .Distinct()
            .CountAsync();
    }

    public async Task DeleteAsync(double bookingId)
    {
        var stamp = await beasContext.WorkOrderTimeStamps
            .FirstOrDefaultAsync(x => x.BookingId == bookingId);

        if (stamp == null)
            throw new KeyNotFoundException($"WorkOrderTimeStamp with BookingId '{bookingId}' not found.");

        // The receipt is matched by ReceiptId using the same booking id, and a missing receipt is
        // allowed. A missing stamp has already thrown, so nothing was removed.
        var receipt = await beasContext.WorkOrderTimeReceipts
            .FirstOrDefaultAsync(x => x.ReceiptId == bookingId);

        beasContext.WorkOrderTimeStamps.Remove(stamp);
        if (receipt != null)
            beasContext.WorkOrderTimeReceipts.Remove(receipt);

        // Both removals are written in this single save call.
        await beasContext.SaveChangesAsync();
    }
}
