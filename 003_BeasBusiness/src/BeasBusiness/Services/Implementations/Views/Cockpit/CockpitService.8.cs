/*
 * Builds a waiting-status snapshot for one resource from two independent read-only queries: the
 * newest planned-resource row with its planning-state name and the automated planner's status, and
 * the newest active work order. Missing results become null fields rather than errors.
 */
using BeasBusiness.Models;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        public async Task<WaitingStatusInfo> GetWaitingStatusAsync(string resourceId, CancellationToken cancellationToken)
        {
            // The 1 equals 1 join pairs every planned row with every planner-status row, so if
            // that status table is empty no row comes back and every state field is null. The left
            // join keeps planned rows whose State has no planning-state match, leaving StateName
            // null.
            var state = await (from pr in beasContext.PlannedResources.AsNoTracking()
                               where pr.ResourceId == resourceId
                               join ps in beasContext.PlanningStates.AsNoTracking() on pr.State equals ps.Id into psj
                               from ps in psj.DefaultIfEmpty()
                               join aw in beasContext.AutomatedPlannerStatus.AsNoTracking() on 1 equals 1
                               orderby pr.CreateAt descending
                               select new
                               {
                                   pr.State,
                                   StateName = ps != null ? ps.Name : null,
                                   aw.ExecutingAt,
                                   aw.Status
                               })
                .FirstOrDefaultAsync(cancellationToken);

            // Only Waiting, Scheduled or InProgress orders count, and the one with the latest
            // WoDate wins.
            var latestWo = await (from w in beasContext.WorkOrders.AsNoTracking()
                                  where w.ResourceId == resourceId
                                     && (w.WoStatus == (int)EWorkOrderStatus.Waiting
                                      || w.WoStatus == (int)EWorkOrderStatus.Scheduled
                                      || w.WoStatus == (int)EWorkOrderStatus.InProgress)
                                  orderby w.WoDate descending
                                  select new { w.WoStatusName, w.WoDate })
                .FirstOrDefaultAsync(cancellationToken);

            // A result object is returned even when both queries find nothing.
            return new WaitingStatusInfo
            {
                State = state?.State,
                StateName = state?.StateName,
                ExecutingAt = state?.ExecutingAt,
                Status = state?.Status,
                LatestWorkOrderStatus = latestWo?.WoStatusName,
                LatestWorkOrderDate = latestWo?.WoDate
            };
        }
    }
}
