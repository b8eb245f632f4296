/*
 * Finds the earliest-starting routing operation scheduled on one resource, joined to its work
 * order position, and returns a display string for the item, a composite operation key and the
 * start date.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    /// <summary>
    /// Service providing database access methods for production cockpit-related functionality.
    /// </summary>
    public partial class CockpitService : ICockpitRepository
    {
        public async Task<WaitingStatusInfo?> GetWaitingStatusInfoAsync(
            string resourceId,
            CancellationToken cancellationToken = default)
        {
            // Positions and routings are matched on the DocEntry and LineNumber pair, and ordering
            // by StartDate makes FirstOrDefault pick the earliest operation.
            var result = await (from pos in beasContext.WorkOrdersPositions.AsNoTracking()
                                join op in beasContext.WorkOrderRoutings
                                    on new { pos.DocEntry, LineNumber = pos.LineNumber }
                                    equals new { op.DocEntry, LineNumber = op.LineNumber }
                                where op.ResourceId == resourceId
                                orderby op.StartDate
                                select new
                                {
                                    // Null parts become empty text: code "A1" with a null name
                                    // gives "A1 - "; DocEntry 10, LineNumber 2, PosId 5 gives
                                    // "10/2/5".
                                    Item = (pos.ItemCode ?? string.Empty) + " - " + (pos.ItemName ?? string.Empty),
                                    WOOperation = op.DocEntry + "/" + op.LineNumber + "/" + op.PosId,
                                    StartDate = op.StartDate
                                }).FirstOrDefaultAsync(cancellationToken);

            // When no operation matches, the object is still returned, with every property null.
            return new WaitingStatusInfo
            {
                Item = result?.Item,
                WOOperation = result?.WOOperation,
                StartDate = result?.StartDate,
            };
        }
    }
}
