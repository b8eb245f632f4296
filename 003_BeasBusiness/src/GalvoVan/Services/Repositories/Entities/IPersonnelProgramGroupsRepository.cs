/*
 * Manages program group assignments per persId and menu group lists per program id. Each can be
 * read and replaced as a whole list, and only the per-program replacement takes the acting user.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelProgramGroupsRepository
{
    Task<List<ProgramGroupAssignmentDto>> GetAssignmentsAsync(string persId);
    Task<List<MenuGroupLookupDto>> GetMenuGroupsAsync();
    Task<List<ProgramGroupAssignmentDto>> ReplaceAsync(string persId, IReadOnlyList<ProgramGroupAssignmentDto> rows);
    Task<List<MenuGroupLookupDto>> GetGroupsByProgramAsync(string programId);
    Task<List<MenuGroupLookupDto>> ReplaceGroupsByProgramAsync(string programId, IReadOnlyList<MenuGroupLookupDto> rows, string currentUser);
}
