/*
 * Builds the resource-group list as a single deferred query. Optional text and member-resource
 * filters narrow the groups first. Per group, subqueries find a placeholder group resource, sum
 * calendar capacity over the window, sum booked minutes and count active members. Everything is
 * projected into ResourceGroupDto, so the database evaluates it all in one statement.
 */
using BeasBusiness.Models.ResourceGroup;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ResourceGroups;

public partial class ResourceGroupsService
{
    /// <summary>
    /// The list counterpart of <see cref="GetByKeyAsync"/>: the same utilisation summary per group
    /// (active members, planned capacity over the planning window, booked hours, the flags and the
    /// placeholder), kept as one composable query. <paramref name="search"/> matches code or
    /// description; <paramref name="resources"/> keeps the groups holding one of those resources.
    /// </summary>
    private IQueryable<ResourceGroupDto> BuildListQuery( int planningDays, string? search, IReadOnlyCollection<string>? resources )
    {
        // The window runs from today's midnight to planningDays later, and both ends are included,
        // so 7 takes calendar dates from today through seven days ahead.
        DateTime windowStart = DateTime.Today;
        DateTime windowEnd = windowStart.AddDays( planningDays );

        var groups = beasContext.ResourceGroups.AsNoTracking();
        // The trimmed text is matched as a substring of the code or the description; case handling
        // follows the database's translation of Contains.
        if ( !string.IsNullOrWhiteSpace( search ) )
        {
            string text = search.Trim();
            groups = groups.Where( g => g.Code.Contains( text ) || ( g.Description != null && g.Description.Contains( text ) ) );
        }
        // Null skips this filter, but an empty collection matches no resource and so returns no
        // groups.
        if ( resources != null )
            groups = groups.Where( g => beasContext.Resources.Any( r => r.Group == g.Code && resources.Contains( r.Code ) ) );

        // A group with a member flagged J or Y as group resource takes planned capacity from the
        // group's own calendar rows of type G; otherwise it sums its members' rows. Each day adds
        // hours per day times machine or person count, with nulls as zero: 8 hours with 2 people
        // over 5 days gives 80. Booked hours count untyped allocations of the group that start on
        // or before the window end, with no lower bound, as minutes divided by 60, so 150 minutes
        // gives 2.5.
        var rows = from g in groups
                   let placeholder = beasContext.Resources
                       .Where( r => r.Group == g.Code && ( r.IsGroupResource == "J" || r.IsGroupResource == "Y" ) )
                       .Select( r => new { r.Code, r.OptimizedId } )
                       .FirstOrDefault()
                   let planned = placeholder != null
                       ? beasContext.ResourceCalendars
                           .Where( c => c.Resource == g.Code && c.ResourceType == "G" && c.DateId >= windowStart && c.DateId <= windowEnd )
                           .Sum( c => ( c.CapacityHoursPerDay ?? 0m ) * ( c.MachinePersonCount ?? 0m ) )
                       : beasContext.ResourceCalendars
                           .Where( c => c.Group == g.Code && c.ResourceType != "G" && c.DateId >= windowStart && c.DateId <= windowEnd )
                           .Sum( c => ( c.CapacityHoursPerDay ?? 0m ) * ( c.MachinePersonCount ?? 0m ) )
                   let actual = beasContext.ResourceAllocations
                       .Where( a => ( a.Type ?? "" ) == "" && a.Group == g.Code && a.StartDate != null && a.StartDate <= windowEnd )
                       .Sum( a => (decimal)( a.TimeMinutes ?? 0 ) ) / 60m
                   select new ResourceGroupDto
                   {
                       // A group is overloaded only when it has planned capacity and its bookings
                       // exceed 90% of it: 73 booked against 80 planned is overloaded, since 73 >
                       // 72. Planned, in contrast, is true for any allocation of the group,
                       // whatever its type or date.
                       Code = g.Code.Trim(),
                       Description = g.Description,
                       CreatedTimestamp = g.CreatedTimestamp,
                       CreatedUser = g.CreatedUser,
                       ModifiedTimestamp = g.ModifiedTimestamp,
                       ModifiedUser = g.ModifiedUser,
                       OptimizedSort = g.OptimizedSort,
                       BitmapId = g.BitmapId,
                       ColorId = g.ColorId,
                       UDF1 = g.UDF1,
                       UDF2 = g.UDF2,
                       UDF3 = g.UDF3,
                       UDF4 = g.UDF4,
                       ResourceCount = beasContext.Resources.Count( r => r.Group == g.Code && ( r.Active == "J" || r.Active == "Y" ) ),
                       PlannedCapacityHours = planned,
                       ActualCapacityHours = actual,
                       Planned = beasContext.ResourceAllocations.Any( a => a.Group == g.Code ),
                       IsOverloaded = planned > 0m && actual > 0.9m * planned,
                       PlaceholderCode = placeholder != null ? placeholder.Code.Trim() : null,
                       PlaceholderOptimizedId = placeholder != null ? placeholder.OptimizedId : null,
                   };
        // Returned unexecuted, so operators the caller adds run in the same database query.
        return rows;
    }
}
