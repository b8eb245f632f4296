using BeasBusiness.Models.Cockpit;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace BeasBusiness.Services.Implementations.Views.Cockpit;

public partial class CockpitService : ICockpitRepository
{
    public async Task<List<CockpitWorkOrderDto>> GetCockpitWorkOrders(GridQuery gridQuery, CancellationToken cancellationToken)
    {
        try
        {
            return await CockpitWorkOrdersQuery(gridQuery).ToListAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            // Any failure, cancellation included, surfaces as BadRequestException wrapping the
            // original.
            throw new BadRequestException("Error al traer las Ordenes de Trabajo del Cockpit.", exception);
        }
    }

    public async Task<WaitingStatusInfo> GetLastWaitingStatusManuallyCreated(string resourceId, CancellationToken cancellationToken)
    {
        // Earliest StartDate among this resource's routing steps wins; each step joins its
        // position on DocEntry and LineNumber. Null item parts become empty, giving e.g. "A100 -
        // Bolt" or " - ".
        var info = await beasContext.WorkOrdersPositions.AsNoTracking()
            .Join(
                beasContext.WorkOrderRoutings,
                pos => new { pos.DocEntry, pos.LineNumber },
                op => new { op.DocEntry, op.LineNumber },
                (pos, op) => new { pos, op }
            )
            .Where(h => h.op.ResourceId == resourceId)
            .OrderBy(h => h.op.StartDate)
            .Select(h => new
            {
                Item = (h.pos.ItemCode ?? string.Empty) + " - " + (h.pos.ItemName ?? string.Empty),
                WOOperation = h.op.DocEntry + "/" + h.op.LineNumber + "/" + h.op.PosId,
                StartDate = h.op.StartDate
            })
            .FirstOrDefaultAsync(cancellationToken);

        // No matching step yields all-null fields, never a null result.
        return new WaitingStatusInfo
        {
            Item = info?.Item,
            WOOperation = info?.WOOperation,
            StartDate = info?.StartDate
        };
    }
}
