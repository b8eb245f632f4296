using GalvoVan.Models.PersonnelOrders;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Orders are always scoped to one person.
/// </summary>
public interface IPersonnelOrdersRepository
{
    IQueryable<PersonnelOrderDto> Get(string persId);
}
