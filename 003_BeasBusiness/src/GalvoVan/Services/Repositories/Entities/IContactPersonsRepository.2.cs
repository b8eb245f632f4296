using BeasBusiness.Models.ContactPerson;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for contact persons (<c>A_KontaktPers</c>).
/// </summary>
public interface IContactPersonsRepository
{
    /// <summary>
    /// Query only, with no write members.
    /// </summary>
    IQueryable<ContactPersonDto> Get();
}
