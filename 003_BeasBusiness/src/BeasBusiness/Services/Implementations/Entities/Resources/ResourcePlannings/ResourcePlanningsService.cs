/*
 * Keeps planning rows, keyed by resource code and start date, in the EF Core context, and rebuilds
 * the calendar of the affected resource after every write. Create and update check the date range
 * and shift minutes first, then save the row, and only then call RegenerateForResourceAsync, so
 * the calendar service works from the row already saved. A calendar failure after the save leaves
 * the row change in place, because nothing here wraps the two steps together. Reads use
 * no-tracking queries and turn rows into DTOs with the mapper expression, compiled on each call.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.ResourcePlanning;
using BeasBusiness.Models.Resource.ResourcePlanning;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourcePlannings
{
    public class ResourcePlanningsService(BeasDbContext beasContext, IBeasResourceCalendarService calendarService) : IResourcePlanningsRepository
    {
        /// <summary>
        /// 1440 is the upper limit for both shift minutes, and it is inclusive, so a shift may end
        /// exactly at the end of the day.
        /// </summary>
        private const int MinutesPerDay = 24 * 60;

        /// <summary>
        /// Regenerates the resource's calendar after its planning changed,
        /// then recomputes it for that resource.
        /// </summary>
        private async Task RegenerateForResourceAsync(string resourceCode, string currentUser)
        {
            // Rebuild the calendar over the full planning window (today → horizon).
            var today = DateTime.Now.Date;
            // The horizon end is asked of the calendar service for today. Regeneration must finish
            // before recompute starts, and every planning change passes refreshPinned: true.
            var horizonEnd = await calendarService.GetHorizonEndAsync(today);
            await calendarService.RegenerateAsync(resourceCode, today, horizonEnd, currentUser, refreshPinned: true);
            await calendarService.RecomputeAsync(resourceCode, currentUser);
        }

        public async Task<ResourcePlanningDto?> GetByKeyAsync(string resource, DateTime dateFrom)
        {
            // DateFrom is compared exactly, time part included. CreateAsync stores only the date
            // part, so a caller key that carries a time of day never finds a row saved by
            // CreateAsync.
            var dbEntity = await beasContext.ResourcePlannings
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Resource == resource && x.DateFrom == dateFrom);

            return dbEntity == null ? null : ResourcePlanningMapper.FromDbToDto.Compile()(dbEntity);
        }

        /// <summary>
        /// Only the date parts are compared, so a range that starts and ends on the same day
        /// passes. A null minute value skips its range check. The upper bound of 1440 is itself
        /// allowed, as is 0.
        /// </summary>
        private static void ValidatePlanning(DateTime dateFrom, DateTime dateTo, int? dayStartMinutes, int? dayEndMinutes)
        {
            if (dateTo.Date < dateFrom.Date)
            {
                throw new ArgumentException("Date To must not be before Date From.");
            }

            if ((dayStartMinutes is not null && (dayStartMinutes < 0 || dayStartMinutes > MinutesPerDay))
                || (dayEndMinutes is not null && (dayEndMinutes < 0 || dayEndMinutes > MinutesPerDay)))
            {
                throw new ArgumentException($"Shift Start and Shift End must be between 0 and {MinutesPerDay} minutes.");
            }

            // An end of 0 skips the order check, so start 480 with end 0 passes, while start 480
            // with end 300 throws. A null start makes the lifted comparison false, so no order
            // error is raised.
            if (dayEndMinutes is not null && dayEndMinutes > 0 && dayEndMinutes < dayStartMinutes)
            {
                throw new ArgumentException("Shift End must not be before Shift Start.");
            }
        }

        /// <summary>
        /// The resource code is trimmed and both dates are cut to midnight before the row is saved.
        /// No check for an existing row with the same key is made here.
        /// </summary>
        public async Task<ResourcePlanningDto> CreateAsync(ResourcePlanningDto dto, string currentUser)
        {
            ValidatePlanning(dto.DateFrom, dto.DateTo, dto.DayStartMinutes, dto.DayEndMinutes);

            var now = DateTime.Now;

            var entity = new BeasBusiness.Models.Resource.ResourcePlanning.ResourcePlanningDB
            {
                Resource = dto.Resource.Trim(),
                DateFrom = dto.DateFrom.Date,
                DateTo = dto.DateTo.Date,
                CapacityHoursPerDay = dto.CapacityHoursPerDay,
                MachinePersonCount = dto.MachinePersonCount,
                Reason = dto.Reason,
                CheckCalendar = dto.CheckCalendar,
                DayStartMinutes = dto.DayStartMinutes,
                DayEndMinutes = dto.DayEndMinutes,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.ResourcePlannings.Add(entity);
            await beasContext.SaveChangesAsync();

            // The row is saved first, so the rebuilt calendar includes it. The trimmed code is
            // passed, so the calendar rebuild uses the same code as the stored row.
            await RegenerateForResourceAsync(entity.Resource, currentUser);

            return ResourcePlanningMapper.FromDbToDto.Compile()(entity);
        }

        public async Task<ResourcePlanningDto> UpdateAsync(string resource, DateTime dateFrom, ResourcePlanningDto dto, string currentUser)
        {
            // Unlike GetByKeyAsync, this query tracks the row, so the property changes below are
            // written out by SaveChangesAsync.
            var entity = await beasContext.ResourcePlannings
                .FirstOrDefaultAsync(x => x.Resource == resource && x.DateFrom == dateFrom);

            if (entity == null)
            {
                throw new KeyNotFoundException($"ResourcePlanning with Resource='{resource}' and DateFrom='{dateFrom:yyyy-MM-dd}' not found.");
            }

            // The stored DateFrom is checked, not dto.DateFrom. Resource and DateFrom are key
            // fields and are never changed here, whatever the DTO holds.
            ValidatePlanning(entity.DateFrom, dto.DateTo, dto.DayStartMinutes, dto.DayEndMinutes);

            entity.DateTo = dto.DateTo.Date;
            entity.CapacityHoursPerDay = dto.CapacityHoursPerDay;
            entity.MachinePersonCount = dto.MachinePersonCount;
            entity.Reason = dto.Reason;
            entity.CheckCalendar = dto.CheckCalendar;
            entity.DayStartMinutes = dto.DayStartMinutes;
            entity.DayEndMinutes = dto.DayEndMinutes;
            entity.ModifiedTimestamp = DateTime.Now;
            entity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            await RegenerateForResourceAsync(entity.Resource, currentUser);

            return ResourcePlanningMapper.FromDbToDto.Compile()(entity);
        }

        public async Task DeleteAsync(string resource, DateTime dateFrom)
        {
            var entity = await beasContext.ResourcePlannings
                .FirstOrDefaultAsync(x => x.Resource == resource && x.DateFrom == dateFrom);

            if (entity == null)
            {
                throw new KeyNotFoundException($"ResourcePlanning with Resource='{resource}' and DateFrom='{dateFrom:yyyy-MM-dd}' not found.");
            }

            // The code is kept in a local variable before removal and then used for the calendar
            // rebuild. DeleteAsync takes no user parameter, so the rebuild runs under the fixed
            // name "System".
            var resourceCode = entity.Resource;
            beasContext.ResourcePlannings.Remove(entity);
            await beasContext.SaveChangesAsync();

            await RegenerateForResourceAsync(resourceCode, "System");
        }
    }
}
