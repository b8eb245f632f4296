namespace GalvoVan.Services.Implementations.Entities.PersonnelOrders;

using System.Linq;

using GalvoVan.Data;
using GalvoVan.Mappings.Entities.PersonnelOrders;
using GalvoVan.Models.PersonnelOrders;
using GalvoVan.Services.Repositories.Entities;

public partial class PersonnelOrdersService : IPersonnelOrdersRepository
{
    private readonly BriletroDbContext briletroContext;

    public PersonnelOrdersService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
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
