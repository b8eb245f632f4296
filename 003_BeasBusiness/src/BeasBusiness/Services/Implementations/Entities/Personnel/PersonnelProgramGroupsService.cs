/*
 * Reads and rewrites two kinds of menu-group data: the program-to-group assignments of one person,
 * stored as person-type "P" rows, and the list of menu groups defined for one program. The read
 * methods return trimmed, ordered DTO lists. Each Replace method loads the current rows, removes
 * those missing from the requested set, updates or adds the rest, saves once and then returns a
 * fresh read. Stored IDs are trimmed before comparison, and in-memory key lookups ignore case.
 * Writes are guarded: an assignment must name a group that exists for its program, and a group can
 * be dropped only while nothing references it.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

public class PersonnelProgramGroupsService : IPersonnelProgramGroupsRepository
{
    /// <summary>
    /// Only rows with this person type are read or changed; menu rows of any other type are left
    /// alone.
    /// </summary>
    private const string PersonType = "P";
    private const string TerminalProgram = "terminal";
    private const string Terminal20Program = "terminal20";

    /// <summary>
    /// Programs in this list are flagged Derived when read and are excluded from both the desired
    /// set and the existing rows when saving.
    /// </summary>
    private static readonly string[] DerivedPrograms = [TerminalProgram, Terminal20Program];
    private static readonly string[] TerminalConnectTypes = ["U", "W", "T"];

    private readonly BeasDbContext beasContext;

    public PersonnelProgramGroupsService(BeasDbContext beasContext) => this.beasContext = beasContext;

    public async Task<List<ProgramGroupAssignmentDto>> GetAssignmentsAsync(string persId)
    {
        var trimmed = persId.Trim();

        var programs = await beasContext.BeasWebPrograms.AsNoTracking()
                               .OrderBy(p => p.ProgramId)
                               .Select(p => new { p.ProgramId, p.Description })
                               .ToListAsync();

        var existing = await beasContext.BeasMenuPers.AsNoTracking()
                           .Where(m => m.PersTyp == PersonType && m.PersId.Trim() == trimmed)
                           .ToListAsync();

        // One group per trimmed program; if a person has several rows for a program, the first
        // row's MenuId is used.
        var byProgram = existing.GroupBy(g => g.ProgramId.Trim())
                            .ToDictionary(g => g.Key, g => g.First().MenuId?.Trim(), StringComparer.OrdinalIgnoreCase);

        // Every web program produces a row, so programs without an assignment appear with a null
        // MenuId.
        return programs.Select(p => ToAssignment(p.ProgramId.Trim(), p.Description, byProgram)).ToList();
    }

    /// <summary>
    /// Builds one assignment row. `terminal20` takes its group from `terminal`; derived programs are
    /// flagged so they are not saved as rows of their own.
    /// </summary>
    private static ProgramGroupAssignmentDto ToAssignment(
        string programId,
        string? description,
        IReadOnlyDictionary<string, string?> byProgram)
    {
        // For example, a person assigned group "A" for `terminal` sees "A" on the `terminal20` row
        // as well, although no `terminal20` row is stored.
        var lookupKey = programId == Terminal20Program ? TerminalProgram : programId;
        return new ProgramGroupAssignmentDto
        {
            ProgramId = programId,
            Description = description,
            MenuId = byProgram.TryGetValue(lookupKey, out var menuId) ? menuId : null,
            Derived = IsDerived(programId)
        };
    }

    private static bool IsDerived(string programId) =>
        DerivedPrograms.Contains(programId.Trim(), StringComparer.OrdinalIgnoreCase);

    public async Task<List<MenuGroupLookupDto>> GetMenuGroupsAsync()
    {
        return await beasContext.BeasMenuGroups.AsNoTracking()
            .OrderBy(g => g.ProgramId).ThenBy(g => g.MenuId)
            .Select(g => new MenuGroupLookupDto
            {
                ProgramId = g.ProgramId.Trim(),
                MenuId = g.MenuId.Trim(),
                DescriptionId = g.DescriptionId
            })
            .ToListAsync();
    }

    public async Task<List<ProgramGroupAssignmentDto>> ReplaceAsync(
        string persId, IReadOnlyList<ProgramGroupAssignmentDto> rows)
    {
        var trimmed = persId.Trim();

        // The person's existence is checked before any row is loaded or changed, so an unknown ID
        // changes nothing.
        var exists = await beasContext.Personnel.AnyAsync(p => p.PersId.Trim() == trimmed);
        if (!exists)
            throw new EntityNotFoundException("PERSONNEL", trimmed);

        // Derived programs are not stored as rows of their own.
        var desired = rows
            .Where(r => !string.IsNullOrWhiteSpace(r.ProgramId) && !string.IsNullOrWhiteSpace(r.MenuId))
            .Where(r => !IsDerived(r.ProgramId))
            .GroupBy(r => r.ProgramId.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().MenuId.Trim(), StringComparer.OrdinalIgnoreCase);

        // At this point desired holds one trimmed MenuId per program: rows with a blank program or
        // group are dropped, derived programs are dropped, and for a repeated program the first
        // row wins. Groups are checked before anything is removed or added, so a failing check
        // leaves no pending change.
        await EnsureGroupsExistAsync(desired);

        // Loaded with tracking so that removals and MenuId edits are written by SaveChangesAsync.
        // The derived filter runs after loading, in memory, so derived-program rows are never
        // deleted or rewritten here.
        var existing = (await beasContext.BeasMenuPers
            .Where(m => m.PersTyp == PersonType && m.PersId.Trim() == trimmed)
            .ToListAsync())
            .Where(m => !IsDerived(m.ProgramId))
            .ToList();

        // Any stored program missing from the request loses its row; an empty request therefore
        // clears all non-derived assignments.
        foreach (var stale in existing.Where(e => !desired.ContainsKey(e.ProgramId.Trim())))
            beasContext.BeasMenuPers.Remove(stale);

        foreach (var (programId, menuId) in desired)
        {
            // An existing row is edited in place. Otherwise a new row is added with the trimmed
            // person ID.
            var row = existing.FirstOrDefault(e => e.ProgramId.Trim().Equals(programId, StringComparison.OrdinalIgnoreCase));
            if (row != null)
                row.MenuId = menuId;
            else
                beasContext.BeasMenuPers.Add(new BeasMenuPersDB
                {
                    ProgramId = programId,
                    PersTyp = PersonType,
                    PersId = trimmed,
                    MenuId = menuId
                });
        }

        // All removals, edits and additions are written in one save. The result is then re-read so
        // it reflects the stored state, including derived rows.
        await beasContext.SaveChangesAsync();
        return await GetAssignmentsAsync(trimmed);
    }

    #region Groups by program (Programs screen)
    public async Task<List<MenuGroupLookupDto>> GetGroupsByProgramAsync(string programId)
    {
        var trimmed = programId.Trim();
        // Rows are mapped through MenuGroupMapper.FromDbToDto and returned ordered by MenuId.
        return await beasContext.BeasMenuGroups.AsNoTracking()
            .Where(g => g.ProgramId.Trim() == trimmed)
            .OrderBy(g => g.MenuId)
            .Select(MenuGroupMapper.FromDbToDto)
            .ToListAsync();
    }

    public async Task<List<MenuGroupLookupDto>> ReplaceGroupsByProgramAsync(
        string programId, IReadOnlyList<MenuGroupLookupDto> rows, string currentUser)
    {
        var trimmed = programId.Trim();
        // Requested groups are keyed by MenuId, ignoring case. A repeated group throws before the
        // database is queried.
        var desired = new Dictionary<string, MenuGroupDomain>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows)
        {
            var domain = MenuGroupMapper.FromDtoToDomain(trimmed, row);
            domain.Validate();
            if (!desired.TryAdd(domain.MenuId, domain))
                throw new InvalidOperationException($"Group '{domain.MenuId}' is listed more than once.");
        }

        var existing = await beasContext.BeasMenuGroups
            .Where(g => g.ProgramId.Trim() == trimmed)
            .ToListAsync();

        // A single timestamp is used, so all groups created or modified in this call carry the
        // same time.
        var now = DateTime.Now;
        var removed = existing.Where(e => !desired.ContainsKey(e.MenuId.Trim())).ToList();
        foreach (var stale in removed)
        {
            var menuId = stale.MenuId.Trim();
            // Throws while the group is still in use. Saving happens only at the end, so an
            // exception here leaves earlier removals in this call unsaved.
            await EnsureGroupNotReferencedAsync(trimmed, menuId);

            // The group's menu entries are removed together with the group, so no entries remain
            // for a group that no longer exists.
            var entries = await beasContext.BeasMenuEntries
                .Where(en => en.ProgramId.Trim() == trimmed && en.MenuId.Trim() == menuId)
                .ToListAsync();
            beasContext.BeasMenuEntries.RemoveRange(entries);
            beasContext.BeasMenuGroups.Remove(stale);
        }

        foreach (var (menuId, domain) in desired)
        {
            var current = existing.FirstOrDefault(e => e.MenuId.Trim().Equals(menuId, StringComparison.OrdinalIgnoreCase));
            if (current != null)
            {
                // Stored descriptions are trimmed, and null counts as empty. For example, stored
                // "Main  " against requested "Main" compares equal, so neither the description nor
                // the audit fields change.
                if ((current.DescriptionId ?? string.Empty).Trim() != (domain.DescriptionId ?? string.Empty))
                {
                    current.DescriptionId = domain.DescriptionId;
                    current.ModifiedTimestamp = now;
                    current.ModifiedUser = currentUser;
                }
            }
            else
            {
                // A new group receives identical created and modified stamps.
                var created = MenuGroupMapper.FromDomainToDb(domain);
                created.CreatedTimestamp = now;
                created.CreatedUser = currentUser;
                created.ModifiedTimestamp = now;
                created.ModifiedUser = currentUser;
                beasContext.BeasMenuGroups.Add(created);
            }
        }

        await beasContext.SaveChangesAsync();
        return await GetGroupsByProgramAsync(trimmed);
    }

    /// <summary>
    /// Every program must reference an existing group of that program.
    /// </summary>
    private async Task EnsureGroupsExistAsync(IReadOnlyDictionary<string, string> groupByProgram)
    {
        // Runs one existence query per program. Stored columns are trimmed, and the keys are
        // already trimmed by the caller.
        foreach (var (programId, menuId) in groupByProgram)
        {
            var exists = await beasContext.BeasMenuGroups.AsNoTracking()
                .AnyAsync(group => group.ProgramId.Trim() == programId && group.MenuId.Trim() == menuId);
            if (!exists)
                throw new ValidationException($"Group '{menuId}' does not exist for program '{programId}'.");
        }
    }

    /// <summary>
    /// A group cannot be removed while personnel still use it: as their menu group (MENU_GROUP or
    /// MENU_GROUP_WEB) for the `terminal` program, or through a per-personnel assignment (BEAS_MENU_PERS).
    /// </summary>
    private async Task EnsureGroupNotReferencedAsync(string programId, string menuId)
    {
        // Direct menu-group references on personnel records are checked only when the program is
        // `terminal`. Other programs skip this query.
        var terminalFood = programId.Equals(TerminalProgram, StringComparison.OrdinalIgnoreCase) &&
            await beasContext.Personnel.AsNoTracking()
                .AnyAsync(PersonnelMenuGroupReferences(menuId));
        if (terminalFood)
            throw new EntityInUseException("PERSONNEL_PROGRAM_GROUP", new object[] { menuId }, new[] { "PERSONNEL" });

        // A per-person assignment of this program and group blocks removal for every program,
        // `terminal` included.
        var assigned = await beasContext.BeasMenuPers.AsNoTracking()
            .AnyAsync(MenuPersReferences(programId, menuId));
        if (assigned)
            throw new EntityInUseException("PERSONNEL_PROGRAM_GROUP", new object[] { menuId }, new[] { "PERSONNEL" });
    }
    #endregion

    #region EF query fragments
    /// <summary>
    /// These are expression trees, so EF Core can translate them into SQL. Columns are trimmed but
    /// the arguments are not, so callers must pass trimmed values.
    /// </summary>
    internal static global::System.Linq.Expressions.Expression<Func<BeasMenuGroupDB, bool>> MenuGroupMatches(
        string programId, string menuId) =>
        group => group.ProgramId.Trim() == programId && group.MenuId.Trim() == menuId;

    /// <summary>
    /// A person references the group through either MenuGroup or MenuGroupWeb; null columns never
    /// match.
    /// </summary>
    internal static global::System.Linq.Expressions.Expression<Func<PersonnelDB, bool>> PersonnelMenuGroupReferences(string menuId) =>
        person => (person.MenuGroup != null && person.MenuGroup.Trim() == menuId) ||
            (person.MenuGroupWeb != null && person.MenuGroupWeb.Trim() == menuId);

    /// <summary>
    /// Assignments with a null MenuId never match.
    /// </summary>
    internal static global::System.Linq.Expressions.Expression<Func<BeasMenuPersDB, bool>> MenuPersReferences(
        string programId, string menuId) =>
        assignment => assignment.ProgramId.Trim() == programId && assignment.MenuId != null && assignment.MenuId.Trim() == menuId;
    #endregion
}
