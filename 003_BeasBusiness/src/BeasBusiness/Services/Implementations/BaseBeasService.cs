using System;
using System.Linq.Expressions;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations;

public abstract class BaseBeasService<TDb, TDto>
    where TDb : class {
    protected readonly BeasDbContext beasContext;

    protected BaseBeasService(BeasDbContext beasContext) {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Accessing this without an override throws, naming the derived service, instead of returning
    /// null.
    /// </summary>
    private protected virtual DbSet<TDb> DbSet => throw new NotImplementedException(GetType().Name + " must override DbSet.");

    // Projection from the entity to its DTO; derived services override it.
    private protected virtual Expression<Func<TDb, TDto>> ToDto => throw new NotImplementedException(GetType().Name + " must override ToDto to use Get() or FindByKeyAsync.");

    // Entities with several collections pay for one round trip per collection under
    // AsSplitQuery; AsSingleQuery materializes identical shapes from a single statement.
    private protected virtual bool SplitQuery => false;
}
