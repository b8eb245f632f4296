using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.PersonnelOrders;
using BeasBusiness.Models.PersonnelOrders;
using BeasBusiness.Services.Repositories.Entities;
using System.Data;

namespace BeasBusiness.Services.Implementations.Entities.PersonnelOrders;

public partial class PersonnelOrdersService : IPersonnelOrdersRepository
{
    private readonly BeasDbContext beasContext;

    public PersonnelOrdersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public IQueryable<PersonnelOrderDto> Get(string persId)
    {
        // The id is trimmed before the query. Rows are mapped in memory, so the returned queryable
        // no longer runs on the database.
        var result = BuildRowQuery(persId.Trim()).AsEnumerable().Select(PersonnelOrderMapper.ToDto).AsQueryable();

        return result;
    }
}
