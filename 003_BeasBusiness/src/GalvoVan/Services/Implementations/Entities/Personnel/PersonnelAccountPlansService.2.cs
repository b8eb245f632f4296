/*
 * Reads and fully replaces one person's account-plan rows, keyed by their from date. ReplaceAsync
 * first validates every incoming row through its domain form. It then deletes stored rows whose
 * from date was not sent, updates rows that match and inserts new ones. All of this is saved in
 * one call, and the result is re-read through GetByPersonAsync so the caller gets the stored rows
 * ordered by from date.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
namespace BeasBusiness.Services.Implementations.Entities.Personnel
{
    public class PersonnelAccountPlansService : IPersonnelAccountPlansRepository
    {
        private readonly BeasDbContext beasContext;

        public PersonnelAccountPlansService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<List<PersonnelAccountPlanDto>> GetByPersonAsync(string persId)
        {
            var trimmed = persId.Trim();
            // Both sides of the person match are trimmed, so padded stored ids still match the
            // trimmed argument.
            var rows = await beasContext.PersonnelAccountPlans.AsNoTracking()
                .Where(r => r.PersId.Trim() == trimmed)
                .OrderBy(r => r.VonDat)
                .ToListAsync();
            return rows.Select(PersonnelAccountPlanMapper.CompiledFromDbToDto).ToList();
        }

        public async Task<List<PersonnelAccountPlanDto>> ReplaceAsync(string persId, IReadOnlyList<PersonnelAccountPlanDto> rows, string currentUser)
        {
            var trimmed = persId.Trim();
            if (!await beasContext.Personnel.AnyAsync(p => p.PersId.Trim() == trimmed))
            {
                throw new KeyNotFoundException($"Personnel '{trimmed}' not found.");
            }
            // Full replacement per person: reject duplicate incoming "from" dates, delete the
            // existing rows not listed, upsert by from date.
            var seen = new HashSet<DateTime>();
            foreach (var dto in rows)
            {
                // Every incoming row is forced onto the trimmed person id, overriding any id the
                // caller sent.
                dto.PersId = trimmed;
                var domain = PersonnelAccountPlanMapper.FromDtoToDomain(dto);
                domain.Validate();
                // Copies Nummer back from the validated domain object, so the second mapping in
                // the upsert loop uses that value.
                dto.Nummer = domain.Nummer;
                // Validation and the duplicate check run before anything is removed or added, so a
                // failure here leaves the context without pending changes.
                if (!seen.Add(domain.VonDat))
                {
                    throw new InvalidOperationException($"From date '{domain.VonDat:yyyy-MM-dd}' is listed more than once.");
                }
            }
            // Loaded with tracking so that Remove and ApplyFields are picked up by
            // SaveChangesAsync.
            var existing = await beasContext.PersonnelAccountPlans.Where(r => r.PersId.Trim() == trimmed).ToListAsync();
            // One timestamp is shared by all rows written in this call.
            var now = DateTime.Now;
            foreach (var row in existing)
            {
                // An empty incoming list therefore removes every stored row for the person.
                if (!seen.Contains(row.VonDat))
                {
                    beasContext.PersonnelAccountPlans.Remove(row);
                }
            }
            foreach (var dto in rows)
            {
                var entity = PersonnelAccountPlanMapper.FromDomainToDb(PersonnelAccountPlanMapper.FromDtoToDomain(dto));
                var found = existing.FirstOrDefault(e => e.VonDat == dto.VonDat);
                if (found is not null)
                {
                    // An updated row keeps its created fields, and only the modified fields are
                    // stamped.
                    PersonnelAccountPlanMapper.ApplyFields(found, entity);
                    found.ModifiedTimestamp = now;
                    found.ModifiedUser = currentUser;
                }
                else
                {
                    entity.CreatedTimestamp = now;
                    entity.CreatedUser = currentUser;
                    entity.ModifiedTimestamp = now;
                    entity.ModifiedUser = currentUser;
                    beasContext.PersonnelAccountPlans.Add(entity);
                }
            }
            await beasContext.SaveChangesAsync();
            return await GetByPersonAsync(trimmed);
        }
    }
}
