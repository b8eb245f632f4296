using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

/// <summary>
/// Reads and replaces the edit rights assignments of a personnel record.
/// </summary>
public class PersonnelEditRightsService : IPersonnelEditRightsRepository
{
    private readonly BeasDbContext beasContext;

    public PersonnelEditRightsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <inheritdoc />
    public async Task<List<PersonnelEditRightDto>> GetByPersonAsync(string persId)
    {
        // Stored ids may carry padding, so both sides are trimmed before comparing; the caller's
        // id is trimmed once here.
        var trimmed = persId.Trim();
        var rows = await beasContext.PersonnelEditRights
            .AsNoTracking()
            .Where(r => r.PersId.Trim() == trimmed)
            .OrderBy(r => r.UserCode)
            .ToListAsync();

        return rows.Select(PersonnelEditRightMapper.CompiledFromDbToDto).ToList();
    }

    /// <inheritdoc />
    public async Task<List<PersonnelEditRightDto>> ReplaceAsync(string persId,
        IReadOnlyList<PersonnelEditRightDto> rows, string currentUser)
    {
        var trimmed = persId.Trim();
        // Checking the person first means a missing record fails before any row is validated or
        // loaded.
        var personExists = await beasContext.Personnel.AnyAsync(p => p.PersId.Trim() == trimmed);
        if (!personExists)
        {
            throw new EntityNotFoundException("PERSONNEL", trimmed);
        }

        // Normalize the incoming user codes and reject duplicates within one submission.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var dto in rows)
        {
            // The DTOs are mutated in place, so the later loops and the duplicate set all see the
            // trimmed code and the trimmed person id.
            dto.PersId = trimmed;
            dto.UserCode = dto.UserCode.Trim();
            var domain = PersonnelEditRightMapper.FromDtoToDomain(dto);
            domain.Validate();
            // The set ignores case, so "abc" and "ABC" in one submission count as duplicates.
            if (!seen.Add(domain.UserCode))
            {
                throw new InvalidOperationException($"User '{domain.UserCode}' is listed more than once.");
            }
        }

        var existing = await beasContext.PersonnelEditRights
            .Where(r => r.PersId.Trim() == trimmed)
            .ToListAsync();

        // Validate every user before mutating so a single unknown code rejects the whole request.
        var newUserCodes = rows.Select(r => r.UserCode).Where(code =>
            !existing.Any(e => e.UserCode.Trim().Equals(code, StringComparison.OrdinalIgnoreCase)));
        // Runs before any Remove or Add, so a failure leaves the context unchanged for this
        // record.
        await EnsureUsersExistAsync(newUserCodes);

        var now = DateTime.Now;

        // Rows the caller no longer lists are removed.
        foreach (var row in existing.Where(e => !seen.Contains(e.UserCode.Trim())))
        {
            beasContext.PersonnelEditRights.Remove(row);
        }

        foreach (var dto in rows)
        {
            var domain = PersonnelEditRightMapper.FromDtoToDomain(dto);
            var row = existing.FirstOrDefault(e =>
                e.UserCode.Trim().Equals(dto.UserCode, StringComparison.OrdinalIgnoreCase));

            if (row != null)
            {
                // Timestamps move only when the mapper reports that a flag actually changed, so
                // resubmitting the same list writes nothing to existing rows.
                if (PersonnelEditRightMapper.ApplyFlags(row, domain))
                {
                    row.ModifiedTimestamp = now;
                    row.ModifiedUser = currentUser;
                }
            }
            else
            {
                var added = PersonnelEditRightMapper.FromDomainToDb(domain);
                added.CreatedTimestamp = now;
                added.CreatedUser = currentUser;
                added.ModifiedTimestamp = now;
                added.ModifiedUser = currentUser;
                beasContext.PersonnelEditRights.Add(added);
            }
        }

        await beasContext.SaveChangesAsync();
        // Re-reads from the database so the result reflects the saved state in user-code order.
        return await GetByPersonAsync(trimmed);
    }

    /// <inheritdoc />
    public async Task<List<PersonnelUserLookupDto>> GetUserLookupAsync()
    {
        var sapUsers = await beasContext.SapUsers.AsNoTracking()
            .Where(u => u.UserCode != null)
            .Select(u => new { u.UserCode, u.UserName })
            .ToListAsync();

        var beasUsers = await beasContext.BeasUsers.AsNoTracking()
            .Select(u => new { u.BenutzerId, u.Zusatztext })
            .ToListAsync();

        // SAP users come first in the concatenation, so when both sources hold the same code
        // regardless of case, the SAP name wins through First().
        var merged = sapUsers.Select(x => new PersonnelUserLookupDto { Code = x.UserCode!.Trim(), Name = x.UserName?.Trim() })
            .Concat(beasUsers.Select(x => new PersonnelUserLookupDto { Code = x.BenutzerId.Trim(), Name = x.Zusatztext?.Trim() }))
            .Where(x => !string.IsNullOrWhiteSpace(x.Code))
            .GroupBy(x => x.Code, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First());

        return merged.OrderBy(x => x.Code, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Fails when one of the given user codes is not a known SAP or BEAS user.
    /// </summary>
    private async Task EnsureUsersExistAsync(IEnumerable<string> userCodes)
    {
        foreach (var userCode in userCodes)
        {
            var inSap = await beasContext.SapUsers.AsNoTracking()
                .AnyAsync(SapUserMatches(userCode));
            // The BEAS lookup runs only when the SAP lookup finds nothing; each code costs one
            // or two queries.
            var inBeas = inSap || await beasContext.BeasUsers.AsNoTracking()
                .AnyAsync(BeasUserMatches(userCode));

            if (!inBeas)
            {
                throw new ValidationException($"User '{userCode}' does not exist.");
            }
        }
    }

    /// <summary>
    /// Predicate matching a SAP user row by its trimmed user code (for EF query translation).
    /// </summary>
    internal static global::System.Linq.Expressions.Expression<Func<SapUserDB, bool>> SapUserMatches(string userCode)
    {
        // The comparison is exact after trimming, so a code differing only in case from a stored
        // user fails here even though duplicates are detected case-insensitively.
        return user => user.UserCode != null && user.UserCode.Trim() == userCode;
    }

    /// <summary>
    /// Predicate matching a BEAS user row by its trimmed user code (for EF query translation).
    /// </summary>
    internal static global::System.Linq.Expressions.Expression<Func<Models.Personnel.BeasUserDB, bool>> BeasUserMatches(string userCode)
    {
        return user => user.BenutzerId.Trim() == userCode;
    }
}
