/*
 * Replaces a person's account plans as a whole set keyed by from-date. ReplaceAsync first
 * validates every incoming row and rejects duplicate from-dates before touching the database. It
 * then loads the tracked rows, removes those whose from-date is absent, updates matching ones and
 * adds the rest. Everything is saved once, then re-read through GetByPersonAsync.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Personnel;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

/// <summary>
/// Account plans (N2M). Replacing a person's schedule requires distinct from-dates,
/// removes plans that left the set, updates the matching ones and adds the new ones.
/// </summary>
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
		// Stored ids are trimmed before comparing, so padded ids still match.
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
			throw new EntityNotFoundException("PERSONNEL", trimmed);
		}

		// A failing row throws here, before any removal, so nothing is saved. An empty list passes
		// and later deletes every existing plan.
		var seen = new HashSet<DateTime>();
		foreach (var dto in rows)
		{
			dto.PersId = trimmed;
			var domain = PersonnelAccountPlanMapper.FromDtoToDomain(dto);
			domain.Validate();
			// This mutates the caller's DTO so the second pass maps the normalized number.
			dto.Nummer = domain.Nummer; // normalize the default
			if (!seen.Add(domain.VonDat))
			{
				throw new InvalidOperationException($"From date '{domain.VonDat:yyyy-MM-dd}' is listed more than once.");
			}
		}

		// These rows are tracked, so removals and the field changes from ApplyFields are written
		// by SaveChangesAsync.
		var existingRows = await beasContext.PersonnelAccountPlans
			.Where(r => r.PersId.Trim() == trimmed)
			.ToListAsync();

		var now = DateTime.Now;
		foreach (var db in existingRows.Where(e => !seen.Contains(e.VonDat)))
		{
			beasContext.PersonnelAccountPlans.Remove(db);
		}

		foreach (var dto in rows)
		{
			var newDb = PersonnelAccountPlanMapper.FromDomainToDb(PersonnelAccountPlanMapper.FromDtoToDomain(dto));
			var existing = existingRows.FirstOrDefault(e => e.VonDat == dto.VonDat);
			if (existing is not null)
			{
				// Modified stamps are set only when ApplyFields reports a change.
				if (PersonnelAccountPlanMapper.ApplyFields(existing, newDb))
				{
					existing.ModifiedTimestamp = now;
					existing.ModifiedUser = currentUser;
				}
			}
			else
			{
				newDb.CreatedTimestamp = now;
				newDb.CreatedUser = currentUser;
				newDb.ModifiedTimestamp = now;
				newDb.ModifiedUser = currentUser;
				beasContext.PersonnelAccountPlans.Add(newDb);
			}
		}

		await beasContext.SaveChangesAsync();
		// Returns the saved state ordered by from-date.
		return await GetByPersonAsync(trimmed);
	}
}
