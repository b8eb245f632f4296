/*
 * Creates, reads, updates and deletes period rules in BeasDbContext, addressed by a string key
 * that is matched after trimming both the stored and the given value. Create and update write the
 * trimmed key into the incoming DTO, map it to a domain object, validate it and map it to a
 * database entity. Update then copies that entity's fields onto the tracked row instead of saving
 * the new object. Delete refuses to remove a rule that personnel records or rule-working-time
 * presets still name. Each write stamps DateTime.Now and the caller's user name into the audit
 * fields.
 */
using BeasBusiness.Components;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.PeriodRule;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.PeriodRules;

public class PeriodRulesService : IPeriodRulesRepository
{
    private readonly BeasDbContext beasContext;

    public PeriodRulesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<PeriodRuleDto?> GetByKeyAsync(string stdRglId)
    {
        string trimmed = stdRglId.Trim();
        // Trimming both sides means a stored 'R1  ' matches a request for ' R1'; AsNoTracking fits
        // because the entity is only mapped to a DTO and never saved.
        PeriodRuleDB? entity = await beasContext.PeriodRules
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.StdRglId.Trim() == trimmed);
        return entity == null ? null : PeriodRuleMapper.CompiledFromDbToDto(entity);
    }

    public async Task<PeriodRuleDto> CreateAsync(PeriodRuleDto dto, string currentUser)
    {
        string trimmed = dto.StdRglId.Trim();
        // The duplicate check uses the same trimmed comparison as the lookups, so 'R1' is refused
        // when 'R1  ' is stored; it runs before validation, so a duplicate key is reported even
        // for an otherwise invalid DTO.
        if (await beasContext.PeriodRules.AnyAsync(x => x.StdRglId.Trim() == trimmed))
        {
            throw new InvalidOperationException($"Period rule '{trimmed}' already exists.");
        }

        // Writes the trimmed key back into the caller's DTO, so both the mapped entity and the
        // returned DTO carry 'R1' rather than ' R1 '.
        dto.StdRglId = trimmed;
        PeriodRuleDomain domain = PeriodRuleMapper.FromDtoToDomain(dto);
        domain.Validate();

        // One timestamp for created and modified, so a new rule starts with equal values in both.
        DateTime now = DateTime.Now;
        PeriodRuleDB dbEntity = PeriodRuleMapper.FromDomainToDb(domain);
        dbEntity.CreatedTimestamp = now;
        dbEntity.CreatedUser = currentUser;
        dbEntity.ModifiedTimestamp = now;
        dbEntity.ModifiedUser = currentUser;

        beasContext.PeriodRules.Add(dbEntity);
        await beasContext.SaveChangesAsync();
        // Mapped from the saved entity, so the result includes the audit fields set here.
        return PeriodRuleMapper.CompiledFromDbToDto(dbEntity);
    }

    public async Task<PeriodRuleDto> UpdateAsync(string stdRglId, PeriodRuleDto dto, string currentUser)
    {
        string trimmed = stdRglId.Trim();
        // Tracked load, so the assignments below are what SaveChangesAsync writes; a missing key
        // throws before the DTO is validated.
        PeriodRuleDB dbEntity = await beasContext.PeriodRules
            .FirstOrDefaultAsync(x => x.StdRglId.Trim() == trimmed)
            ?? throw new KeyNotFoundException($"Period rule '{trimmed}' not found.");

        // The key from the argument replaces whatever key the DTO carried, so an update cannot
        // rename the rule.
        dto.StdRglId = trimmed;
        PeriodRuleDomain domain = PeriodRuleMapper.FromDtoToDomain(dto);
        domain.Validate();

        // The mapped entity only supplies values; copying field by field keeps the tracked row,
        // its key and its created fields unchanged. A column added to the entity must also be
        // added to this list, or updates will not save it.
        PeriodRuleDB mapped = PeriodRuleMapper.FromDomainToDb(domain);
        dbEntity.Bez = mapped.Bez;
        dbEntity.Color = mapped.Color;
        dbEntity.BitmapId = mapped.BitmapId;
        dbEntity.BegVorKernzt = mapped.BegVorKernzt;
        dbEntity.BegWaehKernzt = mapped.BegWaehKernzt;
        dbEntity.BegNachRundung = mapped.BegNachRundung;
        dbEntity.EndWaehKernzt = mapped.EndWaehKernzt;
        dbEntity.EndNachKernzt = mapped.EndNachKernzt;
        dbEntity.EndNachGltzt = mapped.EndNachGltzt;
        dbEntity.TolztBeg = mapped.TolztBeg;
        dbEntity.TolztEnde = mapped.TolztEnde;
        dbEntity.Urlstd = mapped.Urlstd;
        dbEntity.Sperren = mapped.Sperren;
        dbEntity.PauseStmp = mapped.PauseStmp;
        dbEntity.HolidayWorkDay = mapped.HolidayWorkDay;
        dbEntity.Locked = mapped.Locked;

        // Flexitime limits with their percentages and wage types, copied unchanged from the mapped
        // entity.
        dbEntity.GleitzeitGrenze = mapped.GleitzeitGrenze;
        dbEntity.GleitzeitGrenze2 = mapped.GleitzeitGrenze2;
        dbEntity.GleitzeitGrenzePc = mapped.GleitzeitGrenzePc;
        dbEntity.GleitzeitGrenze2Pc = mapped.GleitzeitGrenze2Pc;
        dbEntity.GleitzeitGrenzeWagetype = mapped.GleitzeitGrenzeWagetype;
        dbEntity.GleitzeitGrenze2Wagetype = mapped.GleitzeitGrenze2Wagetype;
        dbEntity.OverloudWagetype = mapped.OverloudWagetype;
        dbEntity.OverloudPc = mapped.OverloudPc;

        // The weekday, Saturday, Sunday and weekly overtime tiers follow as three groups each,
        // with a threshold, a surcharge and a wage type per group.
        dbEntity.Uberstd1Ab = mapped.Uberstd1Ab;
        dbEntity.Uberstd1Zuschlag = mapped.Uberstd1Zuschlag;
        dbEntity.Uberstd1Wagetype = mapped.Uberstd1Wagetype;
        dbEntity.Uberstd2Ab = mapped.Uberstd2Ab;
        dbEntity.Uberstd2Zuschlag = mapped.Uberstd2Zuschlag;
        dbEntity.Uberstd2Wagetype = mapped.Uberstd2Wagetype;
        dbEntity.Uberstd3Ab = mapped.Uberstd3Ab;
        dbEntity.Uberstd3Zuschlag = mapped.Uberstd3Zuschlag;
        dbEntity.Uberstd3Wagetype = mapped.Uberstd3Wagetype;

        dbEntity.SaUberstd1Ab = mapped.SaUberstd1Ab;
        dbEntity.SaUberstd1Zuschlag = mapped.SaUberstd1Zuschlag;
        dbEntity.SaUberstd1Wagetype = mapped.SaUberstd1Wagetype;
        dbEntity.SaUberstd2Ab = mapped.SaUberstd2Ab;
        dbEntity.SaUberstd2Zuschlag = mapped.SaUberstd2Zuschlag;
        dbEntity.SaUberstd2Wagetype = mapped.SaUberstd2Wagetype;
        dbEntity.SaUberstd3Ab = mapped.SaUberstd3Ab;
        dbEntity.SaUberstd3Zuschlag = mapped.SaUberstd3Zuschlag;
        dbEntity.SaUberstd3Wagetype = mapped.SaUberstd3Wagetype;

        dbEntity.SoUberstd1Ab = mapped.SoUberstd1Ab;
        dbEntity.SoUberstd1Zuschlag = mapped.SoUberstd1Zuschlag;
        dbEntity.SoUberstd1Wagetype = mapped.SoUberstd1Wagetype;
        dbEntity.SoUberstd2Ab = mapped.SoUberstd2Ab;
        dbEntity.SoUberstd2Zuschlag = mapped.SoUberstd2Zuschlag;
        dbEntity.SoUberstd2Wagetype = mapped.SoUberstd2Wagetype;
        dbEntity.SoUberstd3Ab = mapped.SoUberstd3Ab;
        dbEntity.SoUberstd3Zuschlag = mapped.SoUberstd3Zuschlag;
        dbEntity.SoUberstd3Wagetype = mapped.SoUberstd3Wagetype;

        dbEntity.WeekUber1Ab = mapped.WeekUber1Ab;
        dbEntity.WeekUber1Zuschlag = mapped.WeekUber1Zuschlag;
        dbEntity.WeekUber1Wagetype = mapped.WeekUber1Wagetype;
        dbEntity.WeekUber2Ab = mapped.WeekUber2Ab;
        dbEntity.WeekUber2Zuschlag = mapped.WeekUber2Zuschlag;
        dbEntity.WeekUber2Wagetype = mapped.WeekUber2Wagetype;
        dbEntity.WeekUber3Ab = mapped.WeekUber3Ab;
        dbEntity.WeekUber3Zuschlag = mapped.WeekUber3Zuschlag;
        dbEntity.WeekUber3Wagetype = mapped.WeekUber3Wagetype;

        // Surcharge windows with their from/to values, percentages and wage types.
        dbEntity.Zuschl1Von = mapped.Zuschl1Von;
        dbEntity.Zuschl1Bis = mapped.Zuschl1Bis;
        dbEntity.Zuschl1bVon = mapped.Zuschl1bVon;
        dbEntity.Zuschl1bBis = mapped.Zuschl1bBis;
        dbEntity.Zuschl2Von = mapped.Zuschl2Von;
        dbEntity.Zuschl2Bis = mapped.Zuschl2Bis;
        dbEntity.Zuschl1Pz = mapped.Zuschl1Pz;
        dbEntity.Zuschl1Wagetype = mapped.Zuschl1Wagetype;
        dbEntity.Zuschl1bPz = mapped.Zuschl1bPz;
        dbEntity.Zuschl1bWagetype = mapped.Zuschl1bWagetype;
        dbEntity.Zuschl2Pz = mapped.Zuschl2Pz;
        dbEntity.Zuschl2Wagetype = mapped.Zuschl2Wagetype;

        // Only the modified audit fields change; CreatedTimestamp and CreatedUser keep their
        // original values.
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();
        // Mapped from the tracked row after saving, so the caller sees the values just written.
        return PeriodRuleMapper.CompiledFromDbToDto(dbEntity);
    }

    public async Task DeleteAsync(string stdRglId)
    {
        string trimmed = stdRglId.Trim();
        PeriodRuleDB dbEntity = await beasContext.PeriodRules
            .FirstOrDefaultAsync(x => x.StdRglId.Trim() == trimmed)
            ?? throw new KeyNotFoundException($"Period rule '{trimmed}' not found.");

        // Runs after the existence check, so an unknown key gives KeyNotFoundException rather than
        // a reference error.
        await EnsureNotReferencedAsync(trimmed);

        beasContext.PeriodRules.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Throws InvalidOperationException when a personnel row or a rule-working-time preset names
    /// the rule, comparing trimmed stored values against the already trimmed key as the lookups do.
    /// Personnel is checked first, so a rule used in both places reports the personnel reference.
    /// </summary>
    private async Task EnsureNotReferencedAsync(string stdRglId)
    {
        bool usedByPersonnel = await beasContext.Personnel.AnyAsync(x => x.StdRglId.Trim() == stdRglId);
        if (usedByPersonnel)
        {
            throw new InvalidOperationException($"Period rule '{stdRglId}' is referenced in Personnel and cannot be deleted.");
        }

        bool usedByRuleWorkingTime = await beasContext.PersonnelRuleWorkingTimes
            .AnyAsync(x => x.StdRglId != null && x.StdRglId.Trim() == stdRglId);
        if (usedByRuleWorkingTime)
        {
            throw new InvalidOperationException($"Period rule '{stdRglId}' is referenced in Personnel rule-working-time presets and cannot be deleted.");
        }
    }
}
