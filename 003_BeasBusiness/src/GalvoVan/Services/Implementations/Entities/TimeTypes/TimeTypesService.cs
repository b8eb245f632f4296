/*
 * Keeps the database context for the time types repository, though the class itself adds no
 * queries or lookups.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;

namespace BeasBusiness.Services.Implementations.Entities.TimeTypes;

public class TimeTypesService : ITimeTypesRepository
{
    private readonly BeasDbContext beasContext;

    public TimeTypesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
