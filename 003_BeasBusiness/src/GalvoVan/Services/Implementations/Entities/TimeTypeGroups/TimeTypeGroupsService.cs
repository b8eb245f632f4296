/*
 * Reads time type groups from the database as untracked DTO queries and finds one by its trimmed
 * code.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.TimeTypeGroup;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;

namespace BeasBusiness.Services.Implementations.Entities.TimeTypeGroups;

public partial class TimeTypeGroupsService : ITimeTypeGroupsRepository
{
    /// <summary>
    /// Left unmaterialised, so callers' filters run in the database.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.TimeTypeGroup.TimeTypeGroupDto> Get() => beasContext.TimeTypeGroups.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.TimeTypeGroup.TimeTypeGroupMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public TimeTypeGroupsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<TimeTypeGroupDto> GetByKeyAsync(string code)
    {
        // Trimming lets " A1 " match code A1; a null code throws, and no match returns null.
        var key = code.Trim();
        return Get().FirstOrDefaultAsync(x => x.Code == key);
    }
}
