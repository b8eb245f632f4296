using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Mappings.Entities.ResourceGroup;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ResourceGroups;

/// <summary>
/// CRUD + reorder for RESOURCE_GROUPS (resource-planning groups).
/// Mapping uses the shared ResourceGroupMapper extensions.
/// </summary>
public partial class ResourceGroupsService : IResourceGroupsRepository
{
    private readonly BeasDbContext beasContext;

    public ResourceGroupsService( BeasDbContext beasContext )
    {
        this.beasContext = beasContext;
    }

    // -------- Get --------

    public IQueryable<ResourceGroupDto> Get( string? search = null, IReadOnlyCollection<string>? resources = null )
        => BuildListQuery( GetPlanningPeriodDays(), search, resources );

    /// <summary>
    /// Reads BEAS_SYS_SETUP.PARAMETERS "fert_kapanztag" — the planning-period
    /// length in days. Returns days + 1, falling back to 8 when the parameter is
    /// absent / not a positive number.
    /// </summary>
    private int GetPlanningPeriodDays()
    {
        string? raw = beasContext.BeasSysSetup.AsNoTracking()
            .Where( x => x.User == "" && x.VariableId == "fert_kapanztag" )
            .Select( x => x.Value )
            .FirstOrDefault();

        // The parameter is stored as text, so anything missing, unparsable, zero or negative falls
        // back to 8. A stored "7" gives 8, the same as the fallback.
        return int.TryParse( raw?.Trim(), out int days ) && days > 0 ? days + 1 : 8;
    }

    /// <summary>
    /// Single-record read by PK (Code) + the utilisation summary:
    /// member count, planned/actual capacity hours, the two flags and — when there is a
    /// placeholder — its Code and OptimizedId.
    /// </summary>
    public async Task<ResourceGroupDto?> GetByKeyAsync( string code )
    {
        ResourceGroupDB? entity = await beasContext.ResourceGroups.AsNoTracking().FirstOrDefaultAsync( x => x.Code == code );
        if ( entity == null ) return null;

        ResourceGroupDto dto = ExpressionCompileCache.CompileCached( ResourceGroupMapper.FromDbToDto ).Invoke( entity );

        // Both "J" and "Y" mean active. Any other value, including null, is not counted.
        dto.ResourceCount = await beasContext.Resources.CountAsync( r =>
            r.Group == code && ( r.Active == "J" || r.Active == "Y" ) );

        int planningDays = GetPlanningPeriodDays();
        DateTime windowStart = DateTime.Today;
        // Both window bounds are inclusive. With planningDays 8 the window runs from today through
        // the eighth day after it, which is nine calendar dates.
        DateTime windowEnd = windowStart.AddDays( planningDays );

        ResourceDB? placeholder = await beasContext.Resources.AsNoTracking()
            .Where( r =>
                r.Group == code &&
                ( r.IsGroupResource == "J" || r.IsGroupResource == "Y" ) )
            .FirstOrDefaultAsync();
        // When several rows match, only the first one returned is used.
        dto.PlaceholderCode = placeholder?.Code.Trim();
        dto.PlaceholderOptimizedId = placeholder?.OptimizedId;

        if ( placeholder != null )
        {
            // A group with a placeholder is measured by its own calendar rows, keyed by the group
            // code with ResourceType "G". The other branch sums the member rows instead, and only
            // one branch runs.
            var aggregate = await beasContext.ResourceCalendars
                .Where( c =>
                    c.Resource == code &&
                    c.ResourceType == "G" &&
                    c.DateId >= windowStart &&
                    c.DateId <= windowEnd )
                .SumAsync( c => ( c.CapacityHoursPerDay ?? 0m ) * ( c.MachinePersonCount ?? 0m ) );
            dto.PlannedCapacityHours = aggregate;
        }
        else
        {
            dto.PlannedCapacityHours = await beasContext.ResourceCalendars
                .Where( c =>
                    c.Group == code &&
                    c.ResourceType != "G" &&
                    c.DateId >= windowStart &&
                    c.DateId <= windowEnd )
                .SumAsync( c => ( c.CapacityHoursPerDay ?? 0m ) * ( c.MachinePersonCount ?? 0m ) );
        }

        // Only allocations with a null or empty Type count. There is no lower date bound, so
        // anything starting on or before windowEnd is included, even if it started before today.
        // Minutes become hours here, so 5400 minutes gives 90.
        dto.ActualCapacityHours = await beasContext.ResourceAllocations
            .Where( a =>
                ( a.Type ?? "" ) == ""
                && a.Group == code
                && a.StartDate != null
                && a.StartDate <= windowEnd )
            .SumAsync( a => (decimal)( a.TimeMinutes ?? 0 ) ) / 60m;

        // This is true for any allocation of the group, whatever its Type or date, so it can be
        // true while ActualCapacityHours is zero.
        dto.Planned = await beasContext.ResourceAllocations
           .AnyAsync( a => a.Group == code );

        // Overloaded means booked hours exceed 90% of planned hours. With 100 planned, 91 booked
        // is overloaded and 90 is not. A group with no planned capacity is never flagged.
        dto.IsOverloaded = dto.PlannedCapacityHours > 0m
                        && dto.ActualCapacityHours > 0.9m * dto.PlannedCapacityHours;

        return dto;
    }

    // -------- Create / Update --------

    private static void ValidateDto( ResourceGroupDto dto, bool isCreate = false )
    {
        var errors = new FieldErrors();
        if ( isCreate )
            errors.Required( "Code", dto.Code ).MaxLength( "Code", dto.Code?.Trim(), 30 );

        errors.MaxLength( "Description", dto.Description, 255 )
              .MaxLength( "BitmapId", dto.BitmapId, 50 )
              .MaxLength( "UDF1", dto.UDF1, 50 )
              .MaxLength( "UDF2", dto.UDF2, 50 )
              .MaxLength( "UDF3", dto.UDF3, 50 )
              .MaxLength( "UDF4", dto.UDF4, 50 )
              .ThrowIfAny();
    }

    /// <summary>
    /// Creates a new RESOURCE_GROUPS row. Throws AlreadyExistsException
    /// when the Code is already in use.
    /// </summary>
    public async Task<ResourceGroupDto> CreateAsync( ResourceGroupDto dto, string currentUser )
    {
        ValidateDto( dto, isCreate: true );

        // The Required check above guarantees Code is non-null here.
        string trimmedCode = dto.Code!.Trim();

        // Uniqueness is checked against the trimmed code, which is the value stored.
        bool exists = await beasContext.ResourceGroups.AnyAsync( x => x.Code == trimmedCode );
        if ( exists ) throw new AlreadyExistsException( "RESOURCE_GROUP", trimmedCode );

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
            ModifiedUser = currentUser,
        };

        beasContext.ResourceGroups.Add(entity);
        await beasContext.SaveChangesAsync();

        return ExpressionCompileCache.CompileCached( ResourceGroupMapper.FromDbToDto ).Invoke( entity );
    }

    /// <summary>
    /// Updates an existing RESOURCE_GROUPS row. When the group has a placeholder
    /// Resource (ISGROUPRESOURCE = "J" or "Y"), writes <c>dto.PlaceholderOptimizedId</c>
    /// to the placeholder's OPTIMIZED_ID in the same save. Throws
    /// EntityNotFoundException when missing.
    /// </summary>
    public async Task<ResourceGroupDto> UpdateAsync( string code, ResourceGroupDto dto, string currentUser )
    {
        ValidateDto( dto );

        ResourceGroupDB? entity = await beasContext.ResourceGroups.FirstOrDefaultAsync( x => x.Code == code );
        if ( entity == null ) throw new EntityNotFoundException( "RESOURCE_GROUP", code );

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

        // Placeholder plane switch.
        ResourceDB? placeholder = await beasContext.Resources.FirstOrDefaultAsync( r =>
            r.Group == code &&
            ( r.IsGroupResource == "J" ||
              r.IsGroupResource == "Y" ) );
        if ( placeholder != null )
        {
            // The submitted value is copied as is, including null. Only the first placeholder
            // found is changed, and it is saved together with the group row.
            placeholder.OptimizedId = dto.PlaceholderOptimizedId;
            placeholder.ModifiedTimestamp = now;
            placeholder.ModifiedUser = currentUser;
        }

        await beasContext.SaveChangesAsync();

        return ExpressionCompileCache.CompileCached( ResourceGroupMapper.FromDbToDto ).Invoke( entity );
    }

    // -------- Delete --------

    /// <summary>
    /// Deletes the group. Throws EntityNotFoundException when missing, or
    /// EntityInUseException when at least one RESOURCES.GROUP points at it.
    /// </summary>
    public async Task DeleteAsync( string code )
    {
        ResourceGroupDB? entity = await beasContext.ResourceGroups.FirstOrDefaultAsync( x => x.Code == code );
        if ( entity == null ) throw new EntityNotFoundException( "RESOURCE_GROUP", code );

        // Every resource pointing at the group blocks deletion, including a placeholder.
        bool hasMembers = await beasContext.Resources.CountAsync( r => r.Group == code ) > 0;
        if ( hasMembers ) throw new EntityInUseException( "RESOURCE_GROUP", new object[] { code }, new[] { "RESOURCE" } );

        beasContext.ResourceGroups.Remove(entity);
        await beasContext.SaveChangesAsync();
    }

    // -------- Reorder --------

    /// <summary>
    /// Renormalises OPTIMIZED_SORT for the supplied groups (by Code) to 1..N in the
    /// supplied order. Every existing group must appear exactly once —
    /// ArgumentException otherwise (count mismatch, duplicate, or a code that
    /// doesn't exist).
    /// </summary>
    public async Task ReorderAsync( IReadOnlyList<string> orderedCodes, string currentUser )
    {
        if ( orderedCodes == null || orderedCodes.Count == 0 )
            throw new ArgumentException( "orderedCodes must not be empty." );

        // A null code becomes an empty string, so two nulls are rejected as duplicates.
        var trimmed = orderedCodes.Select( c => c?.Trim() ?? string.Empty ).ToList();
        var uniqueCheck = new HashSet<string>( trimmed );
        if ( uniqueCheck.Count != trimmed.Count )
            throw new ArgumentException( "orderedCodes contains duplicates." );

        List<ResourceGroupDB> existing = await beasContext.ResourceGroups.ToListAsync();
        // No duplicates, equal counts and every code existing together mean the list is a
        // permutation of all groups. Dropping any one of these three checks would let groups keep
        // stale or clashing sort values.
        if ( trimmed.Count != existing.Count )
            throw new ArgumentException(
                $"orderedCodes count ({trimmed.Count}) does not match existing group count " +
                $"({existing.Count}). Reorder must include every group exactly once." );

        // This throws if two stored codes are equal after trimming.
        var rowsByCode = existing.ToDictionary( g => g.Code.Trim() );

        foreach ( string code in trimmed )
        {
            if ( !rowsByCode.ContainsKey( code ) )
                throw new ArgumentException( $"Resource group '{code}' does not exist." );
        }

        DateTime now = DateTime.Now;
        // Every row gets the same timestamp and is written in one SaveChangesAsync call. Positions
        // are 1-based, so codes [B, A] give B=1 and A=2.
        for ( int i = 0; i < trimmed.Count; i++ )
        {
            ResourceGroupDB row = rowsByCode[trimmed[i]];
            row.OptimizedSort = i + 1;
            row.ModifiedTimestamp = now;
            row.ModifiedUser = currentUser;
        }

        await beasContext.SaveChangesAsync();
    }

    // -------- Optimization sequence --------

    /// <summary>
    /// Optimization sequence of the group: every member Resource of the group
    /// (ISGROUPRESOURCE is not "J"/"Y"), ordered by OPTIMIZED_SORT then Code ASC,
    /// projected as Code/Description/OptimizedId/OptimizedSort.
    /// Throws EntityNotFoundException when the group doesn't exist.
    /// </summary>
    public async Task<List<ResourceOptimizationMemberDto>> GetOptimizationAsync( string code )
    {
        if ( string.IsNullOrWhiteSpace( code ) )
            throw new ArgumentException( "code must not be empty." );

        string trimmed = code.Trim();

        if ( !await beasContext.ResourceGroups.AnyAsync( x => x.Code == trimmed ) )
            throw new EntityNotFoundException( "RESOURCE_GROUP", trimmed );

        // A null IsGroupResource counts as a member, the same as "N".
        return await beasContext.Resources.AsNoTracking()
            .Where( r => r.Group == trimmed &&
                         ( r.IsGroupResource ?? "N" ) != "J" &&
                         ( r.IsGroupResource ?? "N" ) != "Y" )
            .OrderBy( r => r.OptimizedSort )
            .ThenBy( r => r.Code )
            .Select( r => new ResourceOptimizationMemberDto
            {
                Code = r.Code.Trim(),
                Description = r.Description,
                OptimizedId = r.OptimizedId,
                OptimizedSort = r.OptimizedSort,
            } )
            .ToListAsync();
    }

    /// <summary>
    /// Persists the group's member sequence (array position = new 1-based
    /// OPTIMIZED_SORT) and each member's Participate flag (OPTIMIZED_ID 1/0).
    /// Every existing member must appear exactly once — ArgumentException
    /// otherwise (count mismatch, duplicate, or a code that isn't a member of
    /// the group), same discipline as ReorderAsync.
    /// The group's own OPTIMIZED_SORT is untouched and a placeholder Resource's
    /// OPTIMIZED_ID is untouched.
    /// </summary>
    public async Task UpdateOptimizationAsync( string code, IReadOnlyList<OptimizationMemberInput> members, string currentUser )
    {
        if ( string.IsNullOrWhiteSpace( code ) )
            throw new ArgumentException( "code must not be empty." );
        if ( members == null )
            throw new ArgumentException( "members must not be null." );

        string trimmedCode = code.Trim();

        if ( !await beasContext.ResourceGroups.AnyAsync( x => x.Code == trimmedCode ) )
            throw new EntityNotFoundException( "RESOURCE_GROUP", trimmedCode );

        var submitted = members.Select( m => m.Code?.Trim() ?? string.Empty ).ToList();
        // Whitespace-only codes trim to empty and are rejected here.
        if ( submitted.Any( string.IsNullOrEmpty ) )
            throw new ArgumentException( "members contains an empty resource code." );
        if ( new HashSet<string>( submitted ).Count != submitted.Count )
            throw new ArgumentException( "members contains duplicate resource codes." );

        List<ResourceDB> existing = await beasContext.Resources
            .Where( r => r.Group == trimmedCode &&
                         ( r.IsGroupResource ?? "N" ) != "J" &&
                         ( r.IsGroupResource ?? "N" ) != "Y" )
            .ToListAsync();

        // This uses the same permutation rule as ReorderAsync, applied to the group's
        // non-placeholder members.
        if ( submitted.Count != existing.Count )
            throw new ArgumentException(
                $"members count ({submitted.Count}) does not match the group's member count " +
                $"({existing.Count}). The sequence must include every member of group '{trimmedCode}' exactly once." );

        var rowsByCode = existing.ToDictionary( r => r.Code.Trim() );
        foreach ( string c in submitted )
        {
            if ( !rowsByCode.ContainsKey( c ) )
                throw new ArgumentException( $"Resource '{c}' is not a member of group '{trimmedCode}'." );
        }

        DateTime now = DateTime.Now;
        // submitted and members share indexes, so members[i].Participate belongs to submitted[i].
        for ( int i = 0; i < members.Count; i++ )
        {
            ResourceDB row = rowsByCode[submitted[i]];
            row.OptimizedSort = i + 1;
            // Participate true is stored as 1 and false as 0.
            row.OptimizedId = members[i].Participate ? 1 : 0;
            row.ModifiedTimestamp = now;
            row.ModifiedUser = currentUser;
        }

        await beasContext.SaveChangesAsync();
    }

    // -------- Calendar --------

    /// <summary>
    /// Planning-calendar for a whole group: the per-day aggregate
    /// (CAPACITY_HOURS_PER_DAY × MACHINE/PERSON_COUNT) summed across every
    /// member Resource with <c>Group == code</c> and <c>ResourceType != "G"</c>,
    /// excluding the group's placeholder resources, over the inclusive
    /// [<paramref name="from"/>, <paramref name="to"/>] date span. Returns one
    /// entry per DATE_ID present (no gap-filling).
    /// </summary>
    public async Task<List<ResourceCalendarDto>> GetCalendarAsync( string code, DateTime from, DateTime to )
    {
        if ( string.IsNullOrWhiteSpace( code ) )
            throw new ArgumentException( "code must not be empty." );
        // Equal dates are allowed and cover a single day.
        if ( to < from )
            throw new ArgumentException( "dateTo must be on or after dateFrom." );

        string trimmed = code.Trim();

        // Placeholder resources are excluded by code in addition to the ResourceType filter, so
        // their capacity is not added to the members' sum.
        List<string> placeholderCodes = await beasContext.Resources.AsNoTracking()
            .Where( r => r.Group == trimmed &&
                           ( r.IsGroupResource == "J" ||
                             r.IsGroupResource == "Y" ) )
            .Select( r => r.Code.Trim() )
            .ToListAsync();

        List<ResourceCalendarDto> results = await BuildGroupCalendarQuery( trimmed, from, to, placeholderCodes ).ToListAsync();
        // The query projects Resource as an empty string. Both fields are filled with the group
        // code only after materialising.
        foreach ( ResourceCalendarDto d in results )
        {
            d.Resource = trimmed;
            d.Group = trimmed;
        }
        return results;
    }

    /// <summary>
    /// The result has one entry per DateId that has rows, with no gap-filling. For example, if one
    /// member has 8 h × 2 and another has 6 h × 1 on the same day, the entry has
    /// CapacityHoursPerDay 22 and MachinePersonCount 3. Group is compared after trimming.
    /// InterruptionTime is always 0.
    /// </summary>
    internal IQueryable<ResourceCalendarDto> BuildGroupCalendarQuery( string groupCode, DateTime from, DateTime to, IReadOnlyCollection<string> placeholderCodes )
        => beasContext.ResourceCalendars.AsNoTracking()
            .Where( c => c.Group != null && c.Group.Trim() == groupCode &&
                         c.DateId >= from && c.DateId <= to &&
                         c.ResourceType != "G" &&
                         !placeholderCodes.Contains( c.Resource ) )
            .GroupBy( c => c.DateId )
            .OrderBy( g => g.Key )
            .Select( g => new ResourceCalendarDto
            {
                ResourceType = "G",
                Resource = "",
                Date = g.Key,
                CapacityHoursPerDay = g.Sum( c => ( c.CapacityHoursPerDay ?? 0m ) * ( c.MachinePersonCount ?? 0m ) ),
                MachinePersonCount = g.Sum( c => c.MachinePersonCount ?? 0m ),
                InterruptionTime = 0m,
            } );

}
