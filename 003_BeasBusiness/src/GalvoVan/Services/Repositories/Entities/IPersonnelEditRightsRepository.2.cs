using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Read/write access to <c>MKY_PERS_EDIT_RIGHT</c> (LX window "Personal edit rights").
/// Rows are grouped client-side by <see cref="PersonnelEditRightDto.RightGroup"/> for the 2-column UI.
/// </summary>
public interface IPersonnelEditRightsRepository
{
    /// <summary>
    /// Returns every edit-right row of the person; the UI groups them by RightGroup.
    /// </summary>
    Task<List<PersonnelEditRightDto>> GetByPersonAsync(string persId);

    /// <summary>
    /// Wholesale-replace semantics for right-combos: clear all rows, insert the supplied ones.
    /// </summary>
    Task<List<PersonnelEditRightDto>> ReplaceAsync(
        string persId,
        IReadOnlyList<PersonnelEditRightDto> rows,
        string currentUser);

    /// <summary>
    /// Lookup list of users that the edit-rights screen chooses from.
    /// </summary>
    Task<List<PersonnelUserLookupDto>> GetUserLookupAsync();
}
