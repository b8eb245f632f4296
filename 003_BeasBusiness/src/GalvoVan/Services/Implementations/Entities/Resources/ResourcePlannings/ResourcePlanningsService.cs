/*
 * Stores resource planning rows keyed by resource and start date and, after each create, update or
 * delete has been saved, rebuilds that resource's calendar through the calendar service. Reads use
 * no-tracking queries and map rows to DTOs with ResourcePlanningMapper. Writes load or build a
 * tracked row, apply the DTO, stamp the audit fields and save. Create and update both run
 * ValidatePlanning first, so bad dates or shift times throw ArgumentException before anything is
 * written.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.ResourcePlanning;
using BeasBusiness.Models.Resource.ResourcePlanning;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourcePlannings;

public class ResourcePlanningsService : IResourcePlanningsRepository
{
    /// <summary>
    /// Returns a no-tracking query that has not run yet and is projected through the mapper
    /// expression, so callers can filter or page it and the projection runs in the database.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Resource.ResourcePlanning.ResourcePlanningDto> Get() => beasContext.ResourcePlannings.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Resource.ResourcePlanning.ResourcePlanningMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;
    private readonly IBeasResourceCalendarService calendarService;
    /// <summary>
    /// Upper bound for shift times (24 × 60 = 1440). The check in ValidatePlanning uses a strict
    /// greater-than, so exactly 1440 passes.
    /// </summary>
    private const int MinutesPerDay = 24 * 60;

    public ResourcePlanningsService(
        BeasDbContext beasContext,
        IBeasResourceCalendarService calendarService)
    {
        this.beasContext = beasContext;
        this.calendarService = calendarService;
    }

    /// <summary>
    /// Regenerates the calendar from today's date up to the horizon end that the calendar service
    /// gives for today, and only then recomputes. Callers reach this only after SaveChangesAsync
    /// has returned, so a failed save leaves the calendar untouched.
    /// </summary>
    private async Task RegenerateForResourceAsync(string resourceCode, string currentUser)
    {
        DateTime dFrom = DateTime.Now.Date;
        DateTime dTo = await calendarService.GetHorizonEndAsync(dFrom);
        await calendarService.RegenerateAsync(
            resourceCode,
            dFrom,
            dTo,
            currentUser,
            true);
        await calendarService.RecomputeAsync(resourceCode, currentUser);
    }

    public async Task<ResourcePlanningDto> GetByKeyAsync(string resource, DateTime dateFrom)
    {
        ResourcePlanningDB? entity = await beasContext.ResourcePlannings
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Resource == resource && x.DateFrom == dateFrom);

        // A missing key gives null here instead of an exception, unlike UpdateAsync and
        // DeleteAsync.
        return entity == null
            ? null
            : ResourcePlanningMapper.FromDbToDto.CompileCached()(entity);
    }

    private static void ValidatePlanning(DateTime dateFrom, ResourcePlanningDto dto)
    {
        DateTime dateTo = dto.DateTo;
        int? ss = ResourcePlanningMapper.FromHhmm(dto.DayStart);
        int? se = ResourcePlanningMapper.FromHhmm(dto.DayEnd);

        // Only the day parts are compared, so a planning may start and end on the same day
        // whatever the times.
        if (dateTo.Date < dateFrom.Date)
        {
            throw new ArgumentException("Date To must not be before Date From.");
        }

        if ((ss.HasValue && (ss.Value < 0 || ss.Value > MinutesPerDay))
            || (se.HasValue && (se.Value < 0 || se.Value > MinutesPerDay)))
        {
            throw new ArgumentException("Shift Start and Shift End must be between 00:00 and 24:00.");
        }

        // A shift end of 0 is exempt from the ordering check: start 1320 with end 0 passes, while
        // start 1320 with end 1260 throws. If either value is missing, the check is skipped.
        if (se.HasValue && se.Value > 0
            && ss.HasValue && se < ss)
        {
            throw new ArgumentException("Shift End must not be before Shift Start.");
        }
    }

    public async Task<ResourcePlanningDto> CreateAsync(ResourcePlanningDto dto, string currentUser)
    {
        ValidatePlanning(dto.DateFrom, dto);

        var now = DateTime.Now;
        // The key is normalised on insert: the resource code is trimmed and DateFrom is cut to
        // midnight. Later lookups by UpdateAsync, DeleteAsync or GetByKeyAsync match exactly, so
        // they must pass the trimmed code and a date-only value.
        var entity = new ResourcePlanningDB
        {
            Resource = dto.Resource.Trim(),
            DateFrom = dto.DateFrom.Date,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };
        ResourcePlanningMapper.ApplyDtoToDb(dto, entity);

        beasContext.ResourcePlannings.Add(entity);
        await beasContext.SaveChangesAsync();

        await RegenerateForResourceAsync(entity.Resource, currentUser);
        return ResourcePlanningMapper.FromDbToDto.CompileCached()(entity);
    }

    public async Task<ResourcePlanningDto> UpdateAsync(string resource, DateTime dateFrom, ResourcePlanningDto dto, string currentUser)
    {
        // This query is tracked, so the changes applied below are written by SaveChangesAsync.
        ResourcePlanningDB? entity = await beasContext.ResourcePlannings
            .FirstOrDefaultAsync(x => x.Resource == resource && x.DateFrom == dateFrom);

        if (entity == null)
        {
            throw new EntityNotFoundException("RESOURCE_PLANNING", resource, dateFrom.ToString("yyyy-MM-dd"));
        }

        // The date check uses the stored DateFrom, because on update the key comes from the
        // arguments and not from the DTO.
        ValidatePlanning(entity.DateFrom, dto);

        ResourcePlanningMapper.ApplyDtoToDb(dto, entity);
        entity.ModifiedTimestamp = DateTime.Now;
        entity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        await RegenerateForResourceAsync(entity.Resource, currentUser);
        return ResourcePlanningMapper.FromDbToDto.CompileCached()(entity);
    }

    public async Task DeleteAsync(string resource, DateTime dateFrom)
    {
        ResourcePlanningDB? entity = await beasContext.ResourcePlannings
            .FirstOrDefaultAsync(x => x.Resource == resource && x.DateFrom == dateFrom);

        if (entity == null)
        {
            throw new EntityNotFoundException("RESOURCE_PLANNING", resource, dateFrom.ToString("yyyy-MM-dd"));
        }

        // The code is read before Remove so the regeneration call still has it. The audit user
        // passed on is the fixed "System", since this method takes no current user.
        string resourceCode = entity.Resource;
        beasContext.ResourcePlannings.Remove(entity);
        await beasContext.SaveChangesAsync();
        await RegenerateForResourceAsync(resourceCode, "System");
    }
}
