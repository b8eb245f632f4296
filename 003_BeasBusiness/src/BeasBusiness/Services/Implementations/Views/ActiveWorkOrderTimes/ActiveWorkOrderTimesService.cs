using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.ActiveWorkOrderTimes;

public class ActiveWorkOrderTimesService : IActiveWorkOrderTimesRepository
{
    private readonly BeasDbContext beasContext;

    public ActiveWorkOrderTimesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<int> GetDistinctOperatorsCountAsync()
    {
        // Counts distinct non-null personnel ids across all stamps; read-only, so no entities are
        // tracked.
        return beasContext.WorkOrderTimeStamps.AsNoTracking()
            .Where(s => s.PersonnelId != null)
            .Select(s => s.PersonnelId!)
            .Distinct()
            .CountAsync();
    }

    public async Task DeleteAsync(double bookingId)
    {
        var stamp = await beasContext.WorkOrderTimeStamps.FirstOrDefaultAsync(x => x.BookingId == bookingId);
        if (stamp == null)
            throw new EntityNotFoundException("TIME_RECEIPT", [bookingId]);

        var receipt = await beasContext.WorkOrderTimeReceipts.FirstOrDefaultAsync(x => x.ReceiptId == bookingId);

        beasContext.WorkOrderTimeStamps.Remove(stamp);
        if (receipt != null)
            beasContext.WorkOrderTimeReceipts.Remove(receipt);

        // Both removals are saved in one call, so the stamp and its receipt are deleted together.
        await beasContext.SaveChangesAsync();
    }
}
