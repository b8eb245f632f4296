/*
 * Decides whether one work order may be dispatched and explains why not when it can't. It runs
 * three read-only, no-tracking queries: the order's header flags and dates, its position count,
 * and the global capacity-planning setting. It then applies the checks in a fixed order, and the
 * first failing check sets the blocker and reason key and returns. Every result, blocked or not,
 * carries the dates, the position count and the two flags, so callers can show them either way.
 */
using BeasBusiness.Models;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.Priority;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;


namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        /// <summary>
        /// Throws EntityNotFoundException for an unknown docEntry instead of returning a blocked
        /// result.
        /// </summary>
        public async Task<WorkOrderDispatchCheckDto> CheckDispatchAbilityAsync(int docEntry, CancellationToken ct = default)
        {
            // Загружаем только фактический WorkOrder + количество позиций.
            var wo = await beasContext.WorkOrders
                .AsNoTracking()
                .Where(w => w.DocEntry == docEntry)
                .Select(w => new
                {
                    w.Closed,
                    w.StartDate,
                    w.EndDate,
                    w.TimeCalculate,
                    w.Locked,
                    w.Unvisible,
                    w.PlanningOrder,
                    w.ApsStatus
                })
                .FirstOrDefaultAsync(ct);
            if (wo is null) throw new EntityNotFoundException("WORK_ORDER", docEntry);

            // The count is only reported; zero positions never blocks dispatch.
            var positionCount = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(p => p.DocEntry == docEntry)
                .CountAsync(ct);

            // Проверка включённости «планирования мощностей» в BeasSysSetup.
            // VariableId = 'Capacity_planning', User = '' (глобальная настройка).
            // N → false, иначе (в том числе при отсутствии записи) → true. Это гейт на кнопку «Диспетчировать».
            var capacityFlag = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(s => s.VariableId.Trim() == CapacityPlanningSetupKey
                         && s.User.Trim() == "")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);
            // A missing row gives null, which is not equal to "N", so the setting counts as
            // active. For example " n " turns it off, while "Y", an empty value or no row leaves
            // it on.
            var capacityActive = !string.Equals(capacityFlag?.Trim(), "N", StringComparison.OrdinalIgnoreCase);

            var result = new WorkOrderDispatchCheckDto
            {
                CapacityPlanningActive = capacityActive,
                ScheduleAutomatically = wo.TimeCalculate == 1,
                StartDate = wo.StartDate,
                EndDate = wo.EndDate,
                PositionCount = positionCount
            };

            // Глобальный выключатель: без «планирования мощностей» диспетчировка заблокирована.
            if (!capacityActive)
            {
                // This check runs before any work order state, so a closed order reports
                // CapacityPlanningDisabled while planning is off.
                result.Blocker = WorkOrderDispatchBlocker.CapacityPlanningDisabled;
                result.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_CAPACITY_DISABLED";
                return result;
            }

            // Порядок важен: сначала Closed, потом Unvisible, затем Locked и ApsStatus.
            if (wo.Closed)
            {
                result.Blocker = WorkOrderDispatchBlocker.AlreadyClosed;
                result.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_ALREADY_CLOSED";
                return result;
            }
            // Only the value 1 hides the order; any other value passes.
            if (wo.Unvisible == 1)
            {
                result.Blocker = WorkOrderDispatchBlocker.Invisible;
                result.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_INVISIBLE";
                return result;
            }
            // Locked blocks only when PlanningOrder is null or 0. For example Locked with
            // PlanningOrder 5 goes on to the next checks.
            if (wo.Locked && (wo.PlanningOrder ?? 0) == 0)
            {
                result.Blocker = WorkOrderDispatchBlocker.LockedAndNotPlanningOrder;
                result.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_LOCKED";
                return result;
            }
            // Only ApsStatus 1 blocks; other statuses pass.
            if (wo.ApsStatus == 1)
            {
                result.Blocker = WorkOrderDispatchBlocker.AlreadyPlannedByAps;
                result.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_APS_PLANNED";
                return result;
            }

            // Требование TimeCalculate=1.
            if (!result.ScheduleAutomatically)
            {
                // ScheduleAutomatically comes from TimeCalculate == 1, so TimeCalculate 0 or 2
                // stops here even when every other check passed.
                result.Blocker = WorkOrderDispatchBlocker.NotScheduledAutomatically;
                result.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_NOT_AUTO_SCHEDULED";
                return result;
            }

            // Reached only when no check failed; Blocker and ReasonKey are not assigned on this
            // path.
            result.CanDispatch = true;
            return result;
        }
    }
}
