/*
 * Builds a per-resource operational snapshot for a scheduling window that starts today: the
 * earliest time-receipt start and its operator's name, the reserved hours from untyped
 * allocations, and an overload flag comparing reservations with calendar capacity. Each source is
 * read without tracking and grouped in the database, then regrouped in memory by
 * NormalizeResourceCode so raw codes that normalize alike merge. Output codes are the union of
 * receipt and reservation codes, so capacity alone never adds a resource.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Notification;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Phones;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources
{
    public partial class ResourcesService(BeasContext beasContext) : IResourcesRepository
    {
        public async Task<List<ResourceOperationalDto>> GetCachedResourceCodesAsync()
        {
            // The window spans today through today plus this many days; the calendar filter
            // includes both ends, so 14 days covers 15 dates.
            int days = await GetSchedulingPeriodDaysAsync();
            DateTime windowStart = DateTime.Today;
            DateTime windowEnd = windowStart.AddDays(days);

            // 1) Per resource: earliest time-receipt start and lowest operator id.
            var lastReceipt = await beasContext.WorkOrderTimeReceipts
                .AsNoTracking()
                .Where(t => t.ResourceId != null)
                .GroupBy(t => t.ResourceId!)
                .Select(g => new
                {
                    Resource = g.Key,
                    LoggedInSince = g.Min(t => t.StartDate),
                    OperatorId = g.Min(t => t.PersId)
                })
                .ToListAsync();

            // 2) RegisteredBy = name of the operator taken from the time-receipts.
            var operatorIds = lastReceipt
                .Where(s => s.OperatorId != null)
                .Select(s => s.OperatorId!)
                .Distinct()
                .ToList();

            // Contains becomes an IN query over the raw ids, while the lookup below trims both
            // sides before matching.
            var persons = await beasContext.Personnel
                .AsNoTracking()
                .Where(p => operatorIds.Contains(p.PersId))
                .Select(p => new { p.PersId, p.Name1, p.Name2 })
                .ToListAsync();

            // Name1/Name2 may repeat per PersId — keep one entry per operator.
            var nameByPersonId = persons
                .GroupBy(p => p.PersId.Trim())
                .ToDictionary(g => g.Key, g => (g.First().Name1, g.First().Name2));

            // 3) Reservation = sum of allocated minutes of untyped allocations
            //    starting no later than windowEnd — minutes converted to hours.
            var reservations = await beasContext.ResourceAllocations
                .AsNoTracking()
                .Where(re => re.Type == "" && re.Resource != null && re.StartDate != null && re.StartDate <= windowEnd)
                .GroupBy(re => re.Resource!)
                .Select(g => new
                {
                    Resource = g.Key,
                    Minutes = g.Sum(re => re.TimeMinutes ?? 0)
                })
                .ToListAsync();

            // Raw codes that normalize to one key are summed before converting, so 90 and 30
            // minutes become 2 hours.
            var reservationByResource = reservations
                .GroupBy(x => NormalizeResourceCode(x.Resource))
                .ToDictionary(
                    g => g.Key,
                    g => (decimal)g.Sum(x => x.Minutes) / 60m);

            // 4) Capacity = available human/machine hours over the window.
            var capacity = await beasContext.ResourceCalendars
                .AsNoTracking()
                .Where(rc => rc.DateId >= windowStart && rc.DateId <= windowEnd)
                .GroupBy(rc => rc.Resource!)
                .Select(g => new
                {
                    Resource = g.Key,
                    Hours = g.Sum(rc => (rc.CapacityHoursPerDay ?? 0) *
                                        (rc.MachinePersonCount ?? 0))
                })
                .ToListAsync();

            // Capacity is summed per normalized code like reservations, but only looked up for
            // codes already present.
            var capacityByResource = capacity.GroupBy(x => NormalizeResourceCode(x.Resource))
                .ToDictionary(g => g.Key, g => g.Sum(x => x.Hours));

            // 5) Merge the sources into the response list.
            var receiptByResource = lastReceipt.GroupBy(x => NormalizeResourceCode(x.Resource))
                .ToDictionary(g => g.Key, g =>
                {
                    // When several raw codes share a key, only the first group's start time and
                    // operator are used.
                    var first = g.First();
                    string? name = null;
                    // The trimmed join means a missing second name yields just the first name, and
                    // an unknown operator leaves the name null.
                    if (first.OperatorId != null && nameByPersonId.TryGetValue(first.OperatorId.Trim(), out var person))
                        name = $"{person.Name1} {person.Name2}".Trim();
                    return (first.LoggedInSince, RegisteredBy: name);
                });

            // The union gives each code exactly one result entry, even when it appears in both
            // sources.
            var codes = new HashSet<string>(receiptByResource.Keys);
            codes.UnionWith(reservationByResource.Keys);

            List<ResourceOperationalDto> result = new List<ResourceOperationalDto>(codes.Count);
            foreach (string code in codes)
            {
                // A missing receipt leaves the default tuple, so both fields stay null.
                receiptByResource.TryGetValue(code, out var receipt);
                bool hasReservation = reservationByResource.TryGetValue(code, out decimal reservation);
                // Absent capacity stays 0, which the overload check excludes before dividing.
                capacityByResource.TryGetValue(code, out decimal dayCapacity);

                // Overload needs reservations above 90 percent of capacity: 19 of 20 hours gives
                // 0.95 and flags it, 18 of 20 gives exactly 0.9 and does not.
                result.Add(new ResourceOperationalDto
                {
                    Code = code,
                    RegisteredBy = receipt.RegisteredBy,
                    LoggedInSince = receipt.LoggedInSince,
                    Reservation = hasReservation ? reservation : null,
                    IsOverloaded = dayCapacity > 0 && reservation / dayCapacity > 0.9m
                });
            }

            // Order follows the hash set's enumeration, not any sort.
            return result;
        }
    }
}
