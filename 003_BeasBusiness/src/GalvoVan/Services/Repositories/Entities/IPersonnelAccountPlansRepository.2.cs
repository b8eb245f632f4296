using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Account plans are read and written per person.
/// </summary>
public interface IPersonnelAccountPlansRepository
{
    /// <summary>
    /// Returns all plan rows for the person as a list.
    /// </summary>
    Task<List<PersonnelAccountPlanDto>> GetByPersonAsync(string persId);
    /// <summary>
    /// Replace semantics: the set of rows of the person is REPLACED by the given one.
    /// </summary>
    Task<List<PersonnelAccountPlanDto>> ReplaceAsync(string persId, IReadOnlyList<PersonnelAccountPlanDto> rows, string currentUser);
}
