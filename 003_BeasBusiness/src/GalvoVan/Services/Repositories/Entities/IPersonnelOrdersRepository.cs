/*
 * Exposes personnel orders only as a query already narrowed to one persId.
 */
using BeasBusiness.Models.PersonnelOrders;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelOrdersRepository
{
    IQueryable<PersonnelOrderDto> Get(string persId);
}
