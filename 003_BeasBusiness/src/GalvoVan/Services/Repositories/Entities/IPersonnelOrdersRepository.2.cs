/*
 * Exposes a queryable set of orders scoped to one person id.
 */
using BeasBusiness.Models.PersonnelOrders;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelOrdersRepository
{
    IQueryable<PersonnelOrderDto> Get(string persId);
}
