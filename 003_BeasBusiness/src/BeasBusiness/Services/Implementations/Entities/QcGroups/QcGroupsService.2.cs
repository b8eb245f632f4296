/*
 * Creates, reads, updates and deletes QC groups through BeasDbContext. Results are read back
 * through Get, so callers get the same DTO shape as a lookup. Create trims the key and rejects
 * duplicates. Create and update both run the domain object's Validate before mapping to the DB
 * entity. Keys passed to lookup, update and delete are matched as given, without trimming. Delete
 * refuses while a template, valuation, inspection plan or blockage reason still uses the group.
 */
using System.Linq.Expressions;
using BeasBusiness.Mappings.Entities.QcGroup;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcGroups;

public partial class QcGroupsService : IQcGroupsRepository
{
    private readonly BeasDbContext beasContext;

    public QcGroupsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    // insieme ai DTO, dalla chiave
    public Task<QcGroupDto?> GetByKeyAsync(string code)
    {
        // The code is not trimmed here, so " G1" does not find "G1".
        return Get().FirstOrDefaultAsync(x => x.Code == code);
    }

    public async Task<QcGroupDto> CreateAsync(QcGroupDto dto, string currentUser)
    {
        // La chiave viene passata in body ed è parte della PK: non si deriva dalla route
        string trimmedCode = dto.Code.Trim();

        // A duplicate throws InvalidOperationException before validation or any write.
        if (await beasContext.QcGroups.AnyAsync(x => x.Code == trimmedCode))
        {
            throw new InvalidOperationException(
                $"QC Group '{trimmedCode}' already exists.");
        }

        // The trimmed key is written back so that validation and the stored row use it.
        dto.Code = trimmedCode;
        QcGroupDomain domain = QcGroupMapper.FromDtoToDomain(dto);
        // If validation fails, nothing has been added to the context.
        domain.Validate();

        DateTime now = DateTime.Now;

        QcGroupDB dbEntity = QcGroupMapper.FromDomainToDb(domain);
        dbEntity.CreatedTimestamp = now;
        dbEntity.CreatedUser = currentUser;
        dbEntity.ModifiedTimestamp = now;
        dbEntity.ModifiedUser = currentUser;

        beasContext.QcGroups.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // FirstAsync throws if the newly saved group cannot be read back.
        return await Get().FirstAsync(x => x.Code == trimmedCode);
    }

    public async Task<QcGroupDto> UpdateAsync(string code, QcGroupDto dto, string currentUser)
    {
        // This query tracks the entity so that the assignments below are saved.
        QcGroupDB? existing = await beasContext.QcGroups
            .FirstOrDefaultAsync(x => x.Code == code);

        if (existing is null)
        {
            throw new KeyNotFoundException($"QC Group '{code}' not found.");
        }

        dto.Code = code;   // la chiave non si cambia
        QcGroupDomain domain = QcGroupMapper.FromDtoToDomain(dto);
        domain.Validate();

        // Used only as a source of values; the tracked entity receives them, and Code and the
        // Created pair stay as stored.
        QcGroupDB updated = QcGroupMapper.FromDomainToDb(domain);

        // Aggiorna solo gli attributi modificabili, mantenendo i dati di audit originali
        existing.Description = updated.Description;
        existing.Bitmap = updated.Bitmap;
        existing.ColorId = updated.ColorId;
        existing.ModifiedTimestamp = DateTime.Now;
        existing.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return await Get().FirstAsync(x => x.Code == code);
    }

    public async Task DeleteAsync(string code)
    {
        QcGroupDB? existing = await beasContext.QcGroups
            .FirstOrDefaultAsync(x => x.Code == code);

        if (existing is null)
        {
            throw new KeyNotFoundException($"QC Group '{code}' not found.");
        }

        // Soft-check: non cancella se il gruppo è referenziato da altre entità QC.
        bool hasTemplate = await beasContext.QcTemplates.AnyAsync(x => x.GroupId == code);
        if (hasTemplate)
        {
            throw new InvalidOperationException(
                $"QC Group '{code}' is referenced by a QC Template and cannot be deleted.");
        }

        // The reference checks run in order (templates, valuations, inspection plans, then
        // blockage reasons), and the first match decides the message. Each one compares GroupId
        // with the untrimmed code.
        bool hasValuation = await beasContext.QcValuations.AnyAsync(x => x.GroupId == code);
        if (hasValuation)
        {
            throw new InvalidOperationException(
                $"QC Group '{code}' is referenced by a QC Valuation and cannot be deleted.");
        }

        bool hasPlan = await beasContext.QcInspectionPlans.AnyAsync(x => x.GroupId == code);
        if (hasPlan)
        {
            throw new InvalidOperationException(
                $"QC Group '{code}' is referenced by a QC Inspection Plan and cannot be deleted.");
        }

        bool hasBlockageReason = await beasContext.QcBlockageReasons.AnyAsync(x => x.GroupId == code);
        if (hasBlockageReason)
        {
            throw new InvalidOperationException(
                $"QC Group '{code}' is referenced by a QC Blockage Reason and cannot be deleted.");
        }

        // The delete is reached only when no referencing row was found.
        beasContext.QcGroups.Remove(existing);
        await beasContext.SaveChangesAsync();
    }
}
