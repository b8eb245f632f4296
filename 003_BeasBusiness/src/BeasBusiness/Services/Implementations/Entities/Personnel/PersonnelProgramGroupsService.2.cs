/*
 * Reads and rewrites two kinds of menu-group data: the group a person holds for each program, and
 * the set of groups defined for one program. Both replace methods follow one pattern. They build a
 * case-insensitive dictionary of desired rows keyed on trimmed ids and load the existing rows with
 * tracking. Rows missing from the dictionary are removed, matching rows are updated and the rest
 * are added. After a single save, the matching get method re-reads the stored state. Every id
 * comparison trims both the stored column and the argument.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

public class PersonnelProgramGroupsService(BeasDbContext beasContext) : IPersonnelProgramGroupsRepository
{
    private const string PersonType = "P";
    private const string TerminalProgram = "terminal";
    /// <summary>
    /// Only programs with one of these connect types are listed by GetAssignmentsAsync.
    /// </summary>
    private static readonly string[] TerminalConnectTypes = ["U", "W", "T"];

    public async Task<List<ProgramGroupAssignmentDto>> GetAssignmentsAsync(string persId)
    {
        string trimmed = persId.Trim();

        // LEFT JOIN in memory: every program, with the person's group (if any).
        var programs = await beasContext.Programs.AsNoTracking()
            .Where(p => TerminalConnectTypes.Contains(p.ConnectType))
            .OrderBy(p => p.ProgramId)
            .Select(p => new { p.ProgramId, p.Description })
            .ToListAsync();

        var assignments = await beasContext.BeasMenuPers.AsNoTracking()
            .Where(m => m.PersTyp == PersonType && m.PersId.Trim() == trimmed)
            .ToListAsync();

        // When a person has several rows for one program, only the first row's group is kept. The
        // lookup ignores case.
        var byProgram = assignments
            .GroupBy(g => g.ProgramId.Trim())
            .ToDictionary(g => g.Key, g => g.First().MenuId?.Trim(), StringComparer.OrdinalIgnoreCase);

        // Each listed program yields a row, with MenuId null when the person holds no group for
        // it.
        return programs.Select(p => new ProgramGroupAssignmentDto
        {
            ProgramId = p.ProgramId.Trim(),
            Description = p.Description,
            MenuId = byProgram.TryGetValue(p.ProgramId.Trim(), out string? menuId) ? menuId : null
        }).ToList();
    }

    public async Task<List<MenuGroupLookupDto>> GetMenuGroupsAsync()
    {
        return await beasContext.BeasMenuGroups.AsNoTracking()
            .OrderBy(g => g.ProgramId)
            .ThenBy(g => g.MenuId)
            .Select(g => new MenuGroupLookupDto
            {
                ProgramId = g.ProgramId.Trim(),
                MenuId = g.MenuId.Trim(),
                DescriptionId = g.DescriptionId
            })
            .ToListAsync();
    }

    public async Task<List<ProgramGroupAssignmentDto>> ReplaceAsync(string persId, IReadOnlyList<ProgramGroupAssignmentDto> rows)
    {
        string trimmed = persId.Trim();

        // A missing person throws before any row is read or changed.
        if (!await beasContext.Personnel.AnyAsync(p => p.PersId.Trim() == trimmed))
        {
            throw new KeyNotFoundException($"Personnel '{trimmed}' not found.");
        }

        // One group per program: the caller declares which group each program belongs to.
        var desired = rows
            .Where(r => !string.IsNullOrWhiteSpace(r.ProgramId) && !string.IsNullOrWhiteSpace(r.MenuId))
            .GroupBy(r => r.ProgramId.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().MenuId.Trim(), StringComparer.OrdinalIgnoreCase);

        // These rows are loaded with tracking so the removals and MenuId edits below are written
        // by SaveChangesAsync.
        var existing = await beasContext.BeasMenuPers
            .Where(m => m.PersTyp == PersonType && m.PersId.Trim() == trimmed)
            .ToListAsync();

        // Rows whose program is absent from desired are deleted. Input rows with a blank ProgramId
        // or MenuId were filtered out, so sending a blank MenuId, or an empty list, clears those
        // assignments.
        foreach (var row in existing)
        {
            if (!desired.ContainsKey(row.ProgramId.Trim()))
            {
                beasContext.BeasMenuPers.Remove(row);
            }
        }

        foreach (var (programId, menuId) in desired)
        {
            // The match ignores case, so an existing "Terminal" row is updated for "terminal"
            // instead of a second row being added.
            var row = existing.FirstOrDefault(e => e.ProgramId.Trim().Equals(programId, StringComparison.OrdinalIgnoreCase));

            if (row != null)
            {
                row.MenuId = menuId;
            }
            else
            {
                beasContext.BeasMenuPers.Add(new BeasMenuPersDB { ProgramId = programId, PersTyp = PersonType, PersId = trimmed, MenuId = menuId });
            }
        }

        await beasContext.SaveChangesAsync();

        // The result holds only terminal-connect programs, not every program that was written.
        return await GetAssignmentsAsync(trimmed);
    }

    public async Task<List<MenuGroupLookupDto>> GetGroupsByProgramAsync(string programId)
    {
        string trimmed = programId.Trim();

        return await beasContext.BeasMenuGroups.AsNoTracking()
            .Where(g => g.ProgramId.Trim() == trimmed)
            .OrderBy(g => g.MenuId)
            .Select(g => MenuGroupMapper.FromDbToDto(g))
            .ToListAsync();
    }

    public async Task<List<MenuGroupLookupDto>> ReplaceGroupsByProgramAsync(string programId, IReadOnlyList<MenuGroupLookupDto> rows, string currentUser)
    {
        string trimmed = programId.Trim();

        // A repeated MenuId, compared ignoring case, throws before any database read, so nothing
        // is changed.
        var desired = new Dictionary<string, MenuGroupDomain>(StringComparer.OrdinalIgnoreCase);
        foreach (var dto in rows)
        {
            var domain = MenuGroupMapper.FromDtoToDomain(trimmed, dto);
            domain.Validate();
            if (!desired.TryAdd(domain.MenuId, domain))
            {
                throw new InvalidOperationException($"Group '{domain.MenuId}' is listed more than once.");
            }
        }

        var existing = await beasContext.BeasMenuGroups
            .Where(g => g.ProgramId.Trim() == trimmed)
            .ToListAsync();

        // A single local timestamp is shared by every row created or modified in this call.
        var now = DateTime.Now;

        // ToList fixes the stale set before the loop starts removing rows.
        foreach (var stale in existing.Where(e => !desired.ContainsKey(e.MenuId.Trim())).ToList())
        {
            string menuId = stale.MenuId.Trim();

            // Only for the terminal program is a group checked against each person's MenuGroup and
            // MenuGroupWeb. A match throws before SaveChangesAsync, so removals queued earlier in
            // this loop are not saved by this call.
            if (trimmed.Equals(TerminalProgram, StringComparison.OrdinalIgnoreCase))
            {
                bool inUse = await beasContext.Personnel
                    .AnyAsync(p => (p.MenuGroup != null && p.MenuGroup.Trim() == menuId)
                                   || (p.MenuGroupWeb != null && p.MenuGroupWeb.Trim() == menuId));

                if (inUse)
                {
                    throw new InvalidOperationException($"Group '{menuId}' is in use by a person and cannot be deleted.");
                }
            }

            // The group's menu entries for this program are deleted along with it.
            var entries = await beasContext.BeasMenuEntries
                .Where(en => en.ProgramId.Trim() == trimmed && en.MenuId.Trim() == menuId)
                .ToListAsync();
            beasContext.BeasMenuEntries.RemoveRange(entries);

            beasContext.BeasMenuGroups.Remove(stale);
        }

        foreach (var (menuId, domain) in desired)
        {
            var row = existing.FirstOrDefault(e => e.MenuId.Trim().Equals(menuId, StringComparison.OrdinalIgnoreCase));

            // Existing rows keep their created fields; only the description and modified fields
            // change.
            if (row != null)
            {
                row.DescriptionId = domain.DescriptionId;
                row.ModifiedTimestamp = now;
                row.ModifiedUser = currentUser;
            }
            else
            {
                // New rows get identical created and modified values.
                var entity = MenuGroupMapper.FromDomainToDb(domain);
                entity.CreatedTimestamp = now;
                entity.CreatedUser = currentUser;
                entity.ModifiedTimestamp = now;
                entity.ModifiedUser = currentUser;
                beasContext.BeasMenuGroups.Add(entity);
            }
        }

        await beasContext.SaveChangesAsync();

        // The response is rebuilt from the database through GetGroupsByProgramAsync and sorted by
        // MenuId.
        return await GetGroupsByProgramAsync(trimmed);
    }
}
