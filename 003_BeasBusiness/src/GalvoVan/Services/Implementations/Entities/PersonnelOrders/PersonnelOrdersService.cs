namespace BeasBusiness.Services.Implementations.Entities.PersonnelOrders;

using System.Linq;

using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.PersonnelOrders;
using BeasBusiness.Models.PersonnelOrders;
using BeasBusiness.Services.Repositories.Entities;

public partial class PersonnelOrdersService : IPersonnelOrdersRepository
{
    private readonly BeasDbContext beasContext;

    public PersonnelOrdersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public IQueryable<PersonnelOrderDto> Get(string persId)
    {
        // AsEnumerable switches to memory before the mapper's
        // function-reference Select: the mapper body is not translatable
        // to SQL. The IQueryable return type still enables OData paging
        // and projection at the controller.
        return BuildRowQuery(persId.Trim())
            .AsEnumerable()
            .Select(PersonnelOrderMapper.ToDto)
            .AsQueryable();
    }
}
