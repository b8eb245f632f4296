/*
 * Reads a person's account plans as a list and replaces them as a whole with a given list of rows,
 * recording the acting user.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelAccountPlansRepository
{
    Task<List<PersonnelAccountPlanDto>> GetByPersonAsync(string persId);
    Task<List<PersonnelAccountPlanDto>> ReplaceAsync(string persId, IReadOnlyList<PersonnelAccountPlanDto> rows, string currentUser);
}
