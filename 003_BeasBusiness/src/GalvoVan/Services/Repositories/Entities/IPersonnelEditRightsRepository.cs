/*
 * Reads or replaces a person's edit rights as whole lists. It also supplies a user lookup list.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelEditRightsRepository
{
    Task<List<PersonnelEditRightDto>> GetByPersonAsync(string persId);
    Task<List<PersonnelEditRightDto>> ReplaceAsync(string persId, IReadOnlyList<PersonnelEditRightDto> rows, string currentUser);
    Task<List<PersonnelUserLookupDto>> GetUserLookupAsync();
}
