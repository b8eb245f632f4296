/*
 * Builds one deferred EF Core query that reports status flags for every work order position in the
 * given documents. Filtered routings, uncancelled time bookings, inactive items, time stamps and
 * materials are each defined as queries first. They are then placed in the projection, so they run
 * as correlated subqueries in a single database call. Nothing executes until the caller enumerates
 * the result.
 */
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        /// <summary>
        /// The returned query is not tracked and runs only when enumerated. An empty docEntries
        /// collection matches no positions.
        /// </summary>
        internal IQueryable<WorkOrderTreePositionStatusDto> BuildTreePositionStatusQuery(
            IReadOnlyCollection<int> docEntries,
            DateTime today)
        {
            // A null Bde or Active value counts as "J". Only these routings are used to find a
            // position's highest PosId.
            var recordedOperations = beasContext.WorkOrderRoutings
                .AsNoTracking()
                .Where(r =>
                    (r.Bde ?? "J") == "J"
                    && (r.Active ?? "J") == "J");

            // A null Cancel counts as not cancelled, so those bookings still add to scrap.
            var bookedTimes = beasContext.ProductionTimes
                .AsNoTracking()
                .Where(t => (t.Cancel ?? 0) == 0);

            // An item counts as active when it is valid and not frozen on today. Valid means Valid
            // is "N", or Valid is "Y" with today inside ActiveFrom/ActiveTo. Not frozen means
            // Frozen is "N", or Frozen is "Y" with today outside InactiveFrom/InactiveTo. Example:
            // Valid "Y" with ActiveTo set to yesterday makes the item inactive.
            var inactiveItems = beasContext.Items
                .AsNoTracking()
                .Where(i =>
                    !(
                        (
                            i.Valid == "N"
                            || (
                                i.Valid == "Y"
                                && (i.ActiveFrom == null || i.ActiveFrom <= today)
                                && (i.ActiveTo == null || i.ActiveTo >= today)
                            )
                        )
                        &&
                        (
                            i.Frozen == "N"
                            || (
                                i.Frozen == "Y"
                                && !((i.InactiveFrom == null || i.InactiveFrom <= today)
                                    && (i.InactiveTo == null || i.InactiveTo >= today))
                            )
                        )
                    ));

            // Any time stamp row for a position means the position has an open time receipt.
            var openTimeReceipts = beasContext.WorkOrderTimeStamps
                .AsNoTracking();

            var materials = beasContext.WorkOrderMaterials
                .AsNoTracking();

            // ScrapQuantity stays null when no recorded operation exists. Otherwise it sums
            // MengeSchlecht on the last operation only. The pending flags treat null as 1, so only
            // an explicit 0 means pending. HasIssues checks the net booked quantity, so bookings
            // of +5 and -5 give false.
            return beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(p => docEntries.Contains(p.DocEntry))
                .Select(p => new
                {
                    p.DocEntry,
                    p.LineNumber,
                    p.ItemCode,
                    p.StartCapacityPlanning,
                    p.StartDisposition,
                    p.StartBooking,
                    p.StartTimeRequest,
                    p.PrintFlag,
                    p.ReceiptCount,
                    p.QuantityMade,
                    LastOperationId = recordedOperations
                        .Where(r => r.DocEntry == p.DocEntry && r.LineNumber == p.LineNumber)
                        .Max(r => r.PosId)
                })
                .Select(p => new WorkOrderTreePositionStatusDto
                {
                    DocEntry = p.DocEntry,
                    LineNumber = p.LineNumber,
                    ItemInactive = inactiveItems.Any(i => i.ItemCode == p.ItemCode),
                    CapacityPlanningPending = (p.StartCapacityPlanning ?? 1) == 0,
                    MaterialPlanningPending = (p.StartDisposition ?? 1) == 0,
                    StartBookingPending = (p.StartBooking ?? 1) == 0,
                    StartTimeRequestPending = (p.StartTimeRequest ?? 1) == 0,
                    ScrapQuantity = p.LastOperationId == null
                        ? null
                        : bookedTimes
                            .Where(t => t.BelnrId == p.DocEntry && t.BelposId == p.LineNumber
                                && (int?)t.PosId == p.LastOperationId)
                            .Sum(t => t.MengeSchlecht ?? 0m),
                    Printed = p.PrintFlag == "J",
                    HasTimeReceipts = (p.ReceiptCount ?? 0) > 0,
                    HasOpenTimeReceipt = openTimeReceipts
                        .Any(t => t.DocEntry == p.DocEntry && t.LineNumber == p.LineNumber),
                    HasIssues = materials
                        .Where(m => m.DocEntry == p.DocEntry && m.LineNumber == p.LineNumber)
                        .Sum(m => m.BookedQuantity ?? 0m) != 0m,
                    HasReceipts = (p.QuantityMade ?? 0m) > 0m
                });
        }
    }
}
