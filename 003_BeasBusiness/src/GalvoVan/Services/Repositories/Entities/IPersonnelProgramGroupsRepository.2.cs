using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelProgramGroupsRepository
{
    /// <summary>
    /// Returns the program-group assignments of one person.
    /// </summary>
    Task<List<ProgramGroupAssignmentDto>> GetAssignmentsAsync(string persId);
    /// <summary>
    /// Catalogue of menu groups that assignments and program groups choose from.
    /// </summary>
    Task<List<MenuGroupLookupDto>> GetMenuGroupsAsync();
    /// <summary>
    /// Takes no user argument, unlike ReplaceGroupsByProgramAsync.
    /// </summary>
    Task<List<ProgramGroupAssignmentDto>> ReplaceAsync(string persId, IReadOnlyList<ProgramGroupAssignmentDto> rows);

    /// <summary>
    /// Groups currently assigned to a program (UPRG_M_GROUP.PRG_ID=..).
    /// </summary>
    Task<List<MenuGroupLookupDto>> GetGroupsByProgramAsync(string programId);

    /// <summary>
    /// Wholesale-replace of the groups of a program.
    /// </summary>
    Task<List<MenuGroupLookupDto>> ReplaceGroupsByProgramAsync(string programId, IReadOnlyList<MenuGroupLookupDto> rows, string currentUser);
}
