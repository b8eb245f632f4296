/*
 * Reads and writes resource groups through the injected EF Core context: listing, loading one
 * group with capacity figures, create, update and delete, reordering groups, setting the
 * optimization sequence of a group's members, and a per-day group calendar. The capacity reads
 * share GetPlanningPeriodDays, which turns a setup value into the length of a window that starts
 * today. A placeholder resource, meaning a group member whose group-resource flag is "J" or "Y",
 * decides where planned capacity is summed from and is left out of member sequences and calendar
 * sums. Each write method finishes with a single SaveChangesAsync, so its changes commit together.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ResourceGroup;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.ResourceGroups;

public partial class ResourceGroupsService(BeasDbContext beasContext) : IResourceGroupsRepository
{
    /// <summary>
    /// The planning window length is read when this method is called, but the returned IQueryable
    /// runs only when the caller enumerates it, so search and resource filters can still be
    /// composed onto it.
    /// </summary>
    public IQueryable<ResourceGroupDto> Get(string? search = null, IReadOnlyCollection<string>? resources = null)
    {
        int days = GetPlanningPeriodDays();

        return BuildListQuery(days, search, resources);
    }

    /// <summary>
    /// The code is matched exactly, without trimming, and a missing group yields null rather than
    /// an exception.
    /// </summary>
    public async Task<ResourceGroupDto?> GetByKeyAsync(string code)
    {
        var entity = await beasContext.ResourceGroups
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Code == code);

        if (entity == null)
        {
            return null;
        }

        // The mapper expression is compiled on every call to map an entity that is already in
        // memory.
        var dto = ResourceGroupMapper.FromDbToDto.Compile().Invoke(entity);

        // Both "J" and "Y" count as active, and the placeholder resource is not excluded from this
        // count.
        dto.ResourceCount = await beasContext.Resources
            .CountAsync(r =>
                r.Group == code
                && (r.Active == "J" || r.Active == "Y"));

        // The window is inclusive at both ends. A setting of 7 gives 8 days, so the window runs
        // from today's midnight to midnight eight days later.
        int days = GetPlanningPeriodDays();
        DateTime windowStart = DateTime.Today;
        DateTime windowEnd = windowStart.AddDays(days);

        // The query has no ordering, so if several placeholders exist, which one is returned is
        // not fixed.
        ResourceDB? placeholder = await beasContext.Resources
            .AsNoTracking()
            .FirstOrDefaultAsync(r =>
                r.Group == code
                && (r.IsGroupResource == "J" || r.IsGroupResource == "Y"));

        dto.PlaceholderCode = placeholder?.Code.Trim();
        dto.PlaceholderOptimizedId = placeholder?.OptimizedId;

        if (placeholder != null)
        {
            // With a placeholder, capacity comes from calendar rows of type "G" keyed by the group
            // code itself. Each row adds hours times count, with nulls as 0, so 8 hours × 2 adds
            // 16.
            dto.PlannedCapacityHours = await beasContext.ResourceCalendars
                .Where(c => c.Resource == code
                            && c.ResourceType == "G"
                            && c.DateId >= windowStart
                            && c.DateId <= windowEnd)
                .SumAsync(c =>
                    (c.CapacityHoursPerDay ?? 0) *
                    (c.MachinePersonCount ?? 0));
        }
        else
        {
            // Without a placeholder, the group's individual resource rows are summed instead,
            // excluding type "G" so group-level rows are not counted with them.
            dto.PlannedCapacityHours = await beasContext.ResourceCalendars
                .Where(c => c.Group == code
                            && c.ResourceType != "G"
                            && c.DateId >= windowStart
                            && c.DateId <= windowEnd)
                .SumAsync(c =>
                    (c.CapacityHoursPerDay ?? 0) *
                    (c.MachinePersonCount ?? 0));
        }

        // Only allocations whose Type is null or empty and that have a start date count. There is
        // no lower date bound, so allocations starting before today are included. Minutes are
        // summed as decimal and divided by 60, so 150 minutes becomes 2.5 hours.
        dto.ActualCapacityHours = await beasContext.ResourceAllocations
                                      .Where(re =>
                                          (re.Type ?? "") == ""
                                          && re.Group == code
                                          && re.StartDate != default(DateTime?)
                                          && re.StartDate <= windowEnd)
                                      .SumAsync(re => (decimal)(re.TimeMinutes ?? 0)) / 60;

        // True if any allocation references the group, regardless of type or date.
        dto.Planned = await beasContext.ResourceAllocations
            .AnyAsync(re =>
                re.Group == code);

        // A group with a planned capacity of 40 hours is overloaded at 36.5 actual hours but not
        // at 36. A planned capacity of zero never flags.
        dto.IsOverloaded = dto.PlannedCapacityHours > 0
                           && dto.ActualCapacityHours > 0.9m * dto.PlannedCapacityHours;

        return dto;
    }

    /// <summary>
    /// Throws on the first rule broken. The Code checks apply only on create, because update never
    /// writes Code. Null optional fields pass, and their lengths are checked untrimmed.
    /// </summary>
    private static void ValidateDto(ResourceGroupDto dto, bool isCreate = false)
    {
        if (isCreate)
        {
            if (string.IsNullOrWhiteSpace(dto.Code))
            {
                throw new ArgumentException("Code is required.");
            }

            // The length is measured after trimming, matching the value that is stored.
            if (dto.Code.Trim().Length > 30)
            {
                throw new ArgumentException("Code must not exceed 30 characters.");
            }
        }

        if (dto.Description?.Length > 255)
        {
            throw new ArgumentException("Description must not exceed 255 characters.");
        }

        if (dto.BitmapId?.Length > 50)
        {
            throw new ArgumentException("Bitmap ID must not exceed 50 characters.");
        }

        if (dto.UDF1?.Length > 50)
        {
            throw new ArgumentException("UDF1 must not exceed 50 characters.");
        }

        if (dto.UDF2?.Length > 50)
        {
            throw new ArgumentException("UDF2 must not exceed 50 characters.");
        }

        if (dto.UDF3?.Length > 50)
        {
            throw new ArgumentException("UDF3 must not exceed 50 characters.");
        }

        if (dto.UDF4?.Length > 50)
        {
            throw new ArgumentException("UDF4 must not exceed 50 characters.");
        }
    }

    /// <summary>
    /// The code is trimmed before the duplicate check and before storing, so " A " and "A" collide.
    /// </summary>
    public async Task<ResourceGroupDto> CreateAsync(ResourceGroupDto dto, string currentUser)
    {
        ValidateDto(dto, isCreate: true);

        string trimmedCode = dto.Code.Trim();

        bool exists = await beasContext.ResourceGroups.AnyAsync(x => x.Code == trimmedCode);

        if (exists)
        {
            throw new InvalidOperationException($"Resource group '{trimmedCode}' already exists.");
        }

        // One timestamp serves both the created and the modified fields, so a new row shows them
        // equal.
        DateTime now = DateTime.Now;

        var entity = new ResourceGroupDB
        {
            Code = trimmedCode,
            Description = dto.Description,
            OptimizedSort = dto.OptimizedSort,
            BitmapId = dto.BitmapId,
            ColorId = dto.ColorId,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        beasContext.ResourceGroups.Add(entity);
        await beasContext.SaveChangesAsync();

        // Only mapped fields are returned. The counts and capacity figures that GetByKeyAsync adds
        // are not filled here.
        return ResourceGroupMapper.FromDbToDto.Compile().Invoke(entity);
    }

    /// <summary>
    /// The group is looked up by the untrimmed code and loaded tracked, so the property assignments
    /// below are persisted by the single save.
    /// </summary>
    public async Task<ResourceGroupDto> UpdateAsync(string code, ResourceGroupDto dto, string currentUser)
    {
        ValidateDto(dto);

        ResourceGroupDB? entity = await beasContext.ResourceGroups.FirstOrDefaultAsync(x => x.Code == code);

        if (entity == null)
        {
            throw new KeyNotFoundException($"Resource group with code '{code}' not found.");
        }

        DateTime now = DateTime.Now;

        entity.Description = dto.Description;
        entity.OptimizedSort = dto.OptimizedSort;
        entity.BitmapId = dto.BitmapId;
        entity.ColorId = dto.ColorId;
        entity.UDF1 = dto.UDF1;
        entity.UDF2 = dto.UDF2;
        entity.UDF3 = dto.UDF3;
        entity.UDF4 = dto.UDF4;
        entity.ModifiedTimestamp = now;
        entity.ModifiedUser = currentUser;

        // Loaded tracked so that the placeholder's OptimizedId change commits in the same save as
        // the group. If there is no placeholder, dto.PlaceholderOptimizedId is ignored.
        ResourceDB? placeholder = await beasContext.Resources.FirstOrDefaultAsync(r =>
            r.Group == code && (r.IsGroupResource == "J" || r.IsGroupResource == "Y"));

        if (placeholder != null)
        {
            placeholder.OptimizedId = dto.PlaceholderOptimizedId;
            placeholder.ModifiedTimestamp = now;
            placeholder.ModifiedUser = currentUser;
        }

        await beasContext.SaveChangesAsync();

        return ResourceGroupMapper.FromDbToDto.Compile().Invoke(entity);
    }

    /// <summary>
    /// Deletion is refused while any resource references the group, including the placeholder and
    /// inactive resources.
    /// </summary>
    public async Task DeleteAsync(string code)
    {
        var entity = await beasContext.ResourceGroups.FirstOrDefaultAsync(x => x.Code == code);

        if (entity == null)
        {
            throw new KeyNotFoundException($"Resource group with code '{code}' not found.");
        }

        int usedByResources = await beasContext.Resources.CountAsync(r => r.Group == code);

        if (usedByResources > 0)
        {
            throw new InvalidOperationException(
                $"Resource group '{code}' cannot be deleted because it is used by {usedByResources} resource(s).");
        }

        beasContext.ResourceGroups.Remove(entity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// The list must name every existing group exactly once, and position becomes OptimizedSort
    /// starting at 1, so ["B","A"] sets B to 1 and A to 2.
    /// </summary>
    public async Task ReorderAsync(IReadOnlyList<string> orderedCodes, string currentUser)
    {
        if (orderedCodes == null || orderedCodes.Count == 0)
        {
            throw new ArgumentException("orderedCodes must not be empty.");
        }

        // Null entries become empty strings, so they fail the later existence check instead of
        // throwing here.
        List<string> trimmed = orderedCodes.Select(c => c?.Trim() ?? string.Empty).ToList();

        HashSet<string> distinct = new(trimmed);

        if (distinct.Count != trimmed.Count)
        {
            throw new ArgumentException("orderedCodes contains duplicates.");
        }

        // All groups are loaded tracked, because each of them receives a new sort value.
        List<ResourceGroupDB> existing = await beasContext.ResourceGroups.ToListAsync();

        if (trimmed.Count != existing.Count)
        {
            throw new ArgumentException(
                $"orderedCodes count ({trimmed.Count}) does not match existing group count ({existing.Count}). " +
                $"Reorder must include every group exactly once.");
        }

        // Keys are trimmed to match the trimmed input. Two stored codes that trim to the same
        // value make ToDictionary throw.
        Dictionary<string, ResourceGroupDB> byCode = existing.ToDictionary(g => g.Code.Trim());

        foreach (string code in trimmed)
        {
            if (!byCode.ContainsKey(code))
            {
                throw new ArgumentException($"Resource group '{code}' does not exist.");
            }
        }

        DateTime now = DateTime.Now;

        // Every check has passed before the first entity is touched, so rejected input leaves
        // nothing modified.
        for (int i = 0; i < trimmed.Count; i++)
        {
            ResourceGroupDB entity = byCode[trimmed[i]];
            entity.OptimizedSort = i + 1;
            entity.ModifiedTimestamp = now;
            entity.ModifiedUser = currentUser;
        }

        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Returns the group's non-placeholder members ordered by OptimizedSort, with ties broken by
    /// code. An unknown group throws instead of returning an empty list.
    /// </summary>
    public async Task<List<ResourceOptimizationMemberDto>> GetOptimizationAsync(string code)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            throw new ArgumentException("code must not be empty.");
        }

        string trimmed = code.Trim();

        bool groupExists = await beasContext.ResourceGroups.AnyAsync(x => x.Code == trimmed);

        if (!groupExists)
        {
            throw new KeyNotFoundException($"Resource group with code '{trimmed}' not found.");
        }

        // A null group-resource flag is coalesced to "N", so resources without the flag are listed
        // as ordinary members.
        var resources = await beasContext.Resources.AsNoTracking()
            .Where(r => r.Group == trimmed
                        && (r.IsGroupResource ?? "N") != "J"
                        && (r.IsGroupResource ?? "N") != "Y")
            .OrderBy(r => r.OptimizedSort)
            .ThenBy(r => r.Code)
            .Select(r => new ResourceOptimizationMemberDto
            {
                Code = r.Code.Trim(),
                Description = r.Description,
                OptimizedId = r.OptimizedId,
                OptimizedSort = r.OptimizedSort
            })
            .ToListAsync();

        return resources;
    }

    /// <summary>
    /// The members list must be a permutation of the group's non-placeholder resources. List
    /// position sets OptimizedSort from 1, and each entry's Participate value sets OptimizedId.
    /// </summary>
    public async Task UpdateOptimizationAsync(string code, IReadOnlyList<OptimizationMemberInput> members, string currentUser)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            throw new ArgumentException("code must not be empty.");
        }

        if (members == null)
        {
            throw new ArgumentException("members must not be null.");
        }

        string trimmedCode = code.Trim();

        bool groupExists = await beasContext.ResourceGroups.AnyAsync(x => x.Code == trimmedCode);

        if (!groupExists)
        {
            throw new KeyNotFoundException($"Resource group with code '{trimmedCode}' not found.");
        }

        List<string> submitted = members.Select(m => m.Code?.Trim() ?? string.Empty).ToList();

        // Codes that are null or only whitespace trim to empty and are rejected before the
        // duplicate check.
        if (submitted.Any(string.IsNullOrEmpty))
        {
            throw new ArgumentException("members contains an empty resource code.");
        }

        if (new HashSet<string>(submitted).Count != submitted.Count)
        {
            throw new ArgumentException("members contains duplicate resource codes.");
        }

        // Uses the same member filter as GetOptimizationAsync, so a sequence read there can be
        // written back here unchanged.
        List<ResourceDB> groupMembers = await beasContext.Resources
            .Where(r => r.Group == trimmedCode
                        && (r.IsGroupResource ?? "N") != "J"
                        && (r.IsGroupResource ?? "N") != "Y")
            .ToListAsync();

        if (submitted.Count != groupMembers.Count)
        {
            throw new ArgumentException(
                $"members count ({submitted.Count}) does not match the group's member count ({groupMembers.Count}). " +
                $"The sequence must include every member of group '{trimmedCode}' exactly once.");
        }

        Dictionary<string, ResourceDB> byCode = groupMembers.ToDictionary(r => r.Code.Trim());

        foreach (string memberCode in submitted)
        {
            if (!byCode.ContainsKey(memberCode))
            {
                throw new ArgumentException($"Resource '{memberCode}' is not a member of group '{trimmedCode}'.");
            }
        }

        DateTime now = DateTime.Now;

        for (int i = 0; i < members.Count; i++)
        {
            ResourceDB entity = byCode[submitted[i]];
            entity.OptimizedSort = i + 1;
            // Only an explicit false opts out. A Participate value of true or null gives 1, and
            // false gives 0.
            entity.OptimizedId = members[i].Participate != false ? 1 : 0;
            entity.ModifiedTimestamp = now;
            entity.ModifiedUser = currentUser;
        }

        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// The group's existence is not checked, so an unknown code yields an empty list. Equal from
    /// and to dates return at most one day.
    /// </summary>
    public async Task<List<ResourceCalendarDto>> GetCalendarAsync(string code, DateTime from, DateTime to)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            throw new ArgumentException("code must not be empty.");
        }

        if (to < from)
        {
            throw new ArgumentException("dateTo must be on or after dateFrom.");
        }

        string trimmed = code.Trim();

        // Placeholder codes are collected so that the calendar query can exclude their rows from
        // the member sums.
        List<string> placeholderCodes = await beasContext.Resources.AsNoTracking()
            .Where(r => r.Group == trimmed
                        && (r.IsGroupResource == "J" || r.IsGroupResource == "Y"))
            .Select(r => r.Code.Trim())
            .ToListAsync();

        List<ResourceCalendarDto> result = await BuildGroupCalendarQuery(trimmed, from, to, placeholderCodes)
            .ToListAsync();

        // The query leaves Resource empty, so each row is stamped with the group code in memory
        // after loading.
        foreach (ResourceCalendarDto row in result)
        {
            row.Resource = trimmed;
            row.Group = trimmed;
        }

        return result;
    }

    /// <summary>
    /// Reads the global setting, the one with an empty user, synchronously. A positive value n
    /// gives n + 1 days, so "14" gives 15. A missing, non-numeric, zero or negative value falls
    /// back to 8.
    /// </summary>
    private int GetPlanningPeriodDays()
    {
        string? setted = beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(x => x.User == "" && x.VariableId == "fert_kapanztag")
            .Select(x => x.Value)
            .FirstOrDefault();

        return int.TryParse(setted?.Trim(), out int result) && result > 0
            ? result + 1
            : 8;
    }

    /// <summary>
    /// Builds the narrow-shape query for per-date group capacity: one row per day with
    /// (capacityHoursPerDay × machinePersonCount) summed across the group's individual
    /// resources.
    /// </summary>
    internal IQueryable<ResourceCalendarDto> BuildGroupCalendarQuery(
        string groupCode,
        DateTime from,
        DateTime to,
        IReadOnlyCollection<string> placeholderCodes)
    {
        // Group codes are trimmed in the query before comparison. Rows are grouped by date, so
        // dates with no calendar rows are absent from the result. For a date with resources at 8
        // hours × 1 and 7.5 hours × 2, the row holds 23 hours in CapacityHoursPerDay and 3 in
        // MachinePersonCount.
        return beasContext.ResourceCalendars
            .AsNoTracking()
            .Where(c => c.Group != null
                        && c.Group.Trim() == groupCode
                        && c.DateId >= from
                        && c.DateId <= to
                        && c.ResourceType != "G"
                        && !placeholderCodes.Contains(c.Resource))
            .GroupBy(x => x.DateId)
            .OrderBy(g => g.Key)
            .Select(g => new ResourceCalendarDto
            {
                ResourceType = "G",
                Resource = string.Empty,
                Date = g.Key,
                CapacityHoursPerDay = g.Sum(c => (c.CapacityHoursPerDay ?? 0) * (c.MachinePersonCount ?? 0)),
                MachinePersonCount = g.Sum(c => c.MachinePersonCount ?? 0),
                InterruptionTime = 0
            });
    }
}
