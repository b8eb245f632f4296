using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.Personnel
{
    /// <summary>
    /// Edit-rights service. Replace-the-whole-set save, plus a user lookup built from
    /// SAP users and BEAS logins (<see cref="GetUserLookupAsync"/>).
    /// </summary>
    public class PersonnelEditRightsService : IPersonnelEditRightsRepository
    {
        private readonly BeasDbContext beasContext;

        public PersonnelEditRightsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>Rights of one personnel, ordered by user code.</summary>
        public async Task<List<PersonnelEditRightDto>> GetByPersonAsync(string persId)
        {
            var trimmed = persId.Trim();

            var dbRows = await beasContext.PersonnelEditRights
                .AsNoTracking()
                .Where(r => r.PersId.Trim() == trimmed)
                .OrderBy(r => r.UserCode)
                .ToListAsync();

            // Rows are ordered by the stored code, so padding or case differences can affect the
            // order.
            return dbRows.Select(PersonnelEditRightMapper.CompiledFromDbToDto).ToList();
        }

        /// <summary>
        /// Replaces the whole right set of one personnel with the submitted rows: drop rows absent
        /// from the payload, update existing ones, insert new ones. Empty payload clears all rights.
        /// </summary>
        public async Task<List<PersonnelEditRightDto>> ReplaceAsync(
            string persId, IReadOnlyList<PersonnelEditRightDto> rows, string currentUser)
        {
            var trimmed = persId.Trim();

            // Stored ids may carry padding, hence the trim on both sides; an unknown id throws
            // before the payload is touched.
            if (!await beasContext.Personnel.AnyAsync(p => p.PersId.Trim() == trimmed))
            {
                throw new KeyNotFoundException($"Personnel '{trimmed}' not found.");
            }

            // normalise + validate the payload before touching the DB
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var dto in rows)
            {
                // The route id overrides whatever personnel id the payload carries, so one call
                // can never write rights for another person.
                dto.PersId = trimmed;
                dto.UserCode = dto.UserCode.Trim();

                var domain = PersonnelEditRightMapper.FromDtoToDomain(dto);
                domain.Validate();

                // Duplicates are compared after trimming and ignoring case, so "ab" and " AB"
                // count as the same user; the whole call fails before any change is tracked.
                if (!seen.Add(domain.UserCode))
                {
                    throw new InvalidOperationException($"User '{domain.UserCode}' is listed more than once.");
                }
            }

            // replace semantics: load existing, delete what is no longer in the set
            var existing = await beasContext.PersonnelEditRights
                .Where(r => r.PersId.Trim() == trimmed)
                .ToListAsync();

            // One timestamp for the whole save, so every row touched by this call carries the same
            // created or modified time.
            var now = DateTime.Now;

            foreach (var old in existing)
            {
                // Matched on the trimmed code and case-insensitively, like the payload set, so a
                // stored "ab " is kept when the payload holds "AB" rather than deleted and
                // re-added.
                if (!seen.Contains(old.UserCode.Trim()))
                {
                    beasContext.PersonnelEditRights.Remove(old);
                }
            }

            foreach (var dto in rows)
            {
                var domain = PersonnelEditRightMapper.FromDtoToDomain(dto);
                var incoming = PersonnelEditRightMapper.FromDomainToDb(domain);

                // Same trim and case rule as the delete pass, so each payload row updates at most
                // the stored row that survived deletion instead of inserting a duplicate beside
                // it.
                var current = existing.FirstOrDefault(e =>
                    e.UserCode.Trim().Equals(dto.UserCode, StringComparison.OrdinalIgnoreCase));

                if (current != null)
                {
                    PersonnelEditRightMapper.ApplyFlags(current, incoming);
                    current.ModifiedTimestamp = now;
                    current.ModifiedUser = currentUser;
                }
                else
                {
                    incoming.CreatedTimestamp = now;
                    incoming.CreatedUser = currentUser;
                    incoming.ModifiedTimestamp = now;
                    incoming.ModifiedUser = currentUser;
                    beasContext.PersonnelEditRights.Add(incoming);
                }
            }

            // Deletes, updates and inserts go out in a single save; if validation threw earlier,
            // nothing was removed.
            await beasContext.SaveChangesAsync();

            // Reloads from the database so the caller sees the stored, code-ordered set rather
            // than the payload.
            return await GetByPersonAsync(trimmed);
        }

        /// <summary>
        /// Users that can be granted a right: SAP users (code + name) followed by BEAS logins
        /// (BENUTZER_ID as code, ZUSATZTEXT as name), de-duplicated by code case-insensitively.
        /// </summary>
        public async Task<List<PersonnelUserLookupDto>> GetUserLookupAsync()
        {
            // SAP users are read first, so on a code clash with a BEAS login the SAP name wins in
            // the grouping below.
            var sapRows = await beasContext.SapUsers
                .AsNoTracking()
                .Where(u => u.UserCode != null)
                .Select(u => new { Code = u.UserCode, Name = u.UserName })
                .ToListAsync();

            var benutzerRows = await beasContext.BeasUsers
                .AsNoTracking()
                .Select(u => new { Code = u.BenutzerId, Name = u.Zusatztext })
                .ToListAsync();

            // Merge both sources, de-duplicate by code keeping the first entry,
            // and order alphabetically by code.
            return sapRows
                .Concat(benutzerRows)
                .Select(x => new PersonnelUserLookupDto
                {
                    Code = x.Code?.Trim(),
                    Name = x.Name?.Trim(),
                })
                .Where(x => !string.IsNullOrWhiteSpace(x.Code))
                .GroupBy(x => x.Code, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .OrderBy(x => x.Code, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
