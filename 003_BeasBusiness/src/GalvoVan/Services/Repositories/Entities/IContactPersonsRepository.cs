/*
 * Read-only queryable contact persons, with no lookup or write methods.
 */
using BeasBusiness.Models.ContactPerson;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IContactPersonsRepository
{
  IQueryable<ContactPersonDto> Get();
}
