using System.Linq.Expressions;

using BeasBusiness.Data;
using BeasBusiness.Extensions.Queryable;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations;

/// <summary>
/// Base class for Beas CRUD services (Companies, Currencies, etc.) that operate
/// against <see cref="BeasDbContext"/> directly without going through
/// <c>IObjectDAO</c>. Provides a single in-line DTO projection (<see cref="ToDto"/>)
/// reused by both <see cref="Get(int, int)"/> (list) and
/// <see cref="FindByKeyAsync"/> (single) so the two endpoints can never drift.
/// </summary>
/// <typeparam name="TDb">EF entity type (e.g. <c>Company</c>, <c>Currency</c>).</typeparam>
/// <typeparam name="TDto">Public DTO returned by the API.</typeparam>
public abstract class BaseBeasService<TDb, TDto>(BeasDbContext beasContext)
    where TDb : class
{
    /// <summary>
    /// Primary constructor parameters are visible only inside this class, so the context is copied
    /// into a protected field for derived services to query through. Keep it readonly: DbSet and
    /// ToDto overrides in those services read this one instance, and reassigning it would let
    /// queries in the same service run against different contexts.
    /// </summary>
    protected readonly BeasDbContext beasContext = beasContext;

    /// <summary>EF set the concrete service queries from. Override per service.</summary>
    private protected virtual DbSet<TDb> DbSet => throw new NotImplementedException(GetType().Name + " must override DbSet.");

    /// <summary>
    /// In-line projection used by both list and single-record endpoints. Concrete
    /// services override with their own <c>new TDto { ... }</c> expression — the
    /// EF translation happens once and is shared between the two code paths.
    /// </summary>
    private protected virtual Expression<Func<TDb, TDto>> ToDto => throw new NotImplementedException(
        GetType().Name + " must override ToDto to use Get() or FindByKeyAsync.");

    /// <summary>
    /// Whether list and single-record queries should opt into EF's
    /// <see cref="QueryTrackingBehavior.NoTracking"/> for everything ToDto reaches.
    /// Set to true by services whose ToDto navigates a lot of related entities
    /// (Company does — Branch, Address, Local, AddressFormat, State, Country).
    /// Tracking those navigations is pure overhead since ToDto only reads.
    /// </summary>
    private protected virtual bool SplitQuery => false;
}
