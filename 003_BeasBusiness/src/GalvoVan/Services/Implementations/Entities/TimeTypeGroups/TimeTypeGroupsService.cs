using GalvoVan.Data;
using GalvoVan.Models.TimeTypeGroup;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Services.Repositories.Masters;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;

namespace GalvoVan.Services.Implementations.Entities.TimeTypeGroups;

public partial class TimeTypeGroupsService : ITimeTypeGroupsRepository
{
    private readonly BriletroDbContext briletroContext;

    public TimeTypeGroupsService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }

    public Task<TimeTypeGroupDto> GetByKeyAsync(string code)
    {
        // Trimming lets a code with stray spaces still match, but a null code throws here before
        // any query runs.
        var key = code.Trim();
        // Returns null when no group has the code; if several share it, the first the query yields
        // wins.
        return Get().FirstOrDefaultAsync(x => x.Code == key);
    }
}
