/*
 * Manages QC blockage reasons. Get builds a query that left-joins each reason to its QC group, and
 * the other methods reuse it to return results. Keys are trimmed on input and matched against the
 * trimmed stored code, so "AB" and "AB  " address the same row. Create and update normalize
 * GroupId, check that the group exists, and run the domain object's Validate before mapping to the
 * DB entity and writing. Delete refuses while a QC order, order line or measurement still names
 * the reason.
 */
using System.Linq.Expressions;
using BeasBusiness.Mappings.Entities.QcBlockageReason;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using LinqKit;

namespace BeasBusiness.Services.Implementations.Entities.QcBlockageReasons;

public partial class QcBlockageReasonsService : IQcBlockageReasonsRepository
{
    /// <summary>
    /// AsExpandable lets LinqKit inline FromDbToDto.Invoke into the query so it is translated
    /// rather than called per row. The group join with DefaultIfEmpty keeps reasons that have no
    /// GroupId or an unknown one, and passes grp to the mapper as null.
    /// </summary>
    public IQueryable<QcBlockageReasonDto> Get() => from r in beasContext.QcBlockageReasons.AsNoTracking().AsExpandable() join g in beasContext.QcGroups.AsNoTracking() on r.GroupId equals g.Code into groups from grp in groups.DefaultIfEmpty() select QcBlockageReasonMapper.FromDbToDto.Invoke(r, grp);
    private readonly BeasDbContext beasContext;

    public QcBlockageReasonsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    // insieme ai DTO, dalla chiave
    public Task<QcBlockageReasonDto?> GetByKeyAsync(string code)
    {
        string trimmedCode = code.Trim();
        // Both sides are trimmed, so a stored "X  " matches a request for " X ".
        return Get().FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);
    }

    public async Task<QcBlockageReasonDto> CreateAsync(
        QcBlockageReasonDto dto, string currentUser)
    {
        // La chiave viene passata in body ed è parte della PK: non si deriva dalla route
        string trimmedCode = dto.Code.Trim();

        // The duplicate check uses the same trimmed comparison as lookups and throws
        // InvalidOperationException before anything is written.
        if (await beasContext.QcBlockageReasons.AnyAsync(x => x.Code.Trim() == trimmedCode))
        {
            throw new InvalidOperationException(
                $"QC Blockage Reason '{trimmedCode}' already exists.");
        }

        // An empty or whitespace-only GroupId becomes null, which means no group and skips the
        // existence check; for example, " G1 " becomes "G1".
        dto.GroupId = string.IsNullOrWhiteSpace(dto.GroupId) ? null : dto.GroupId.Trim();
        await EnsureGroupExistsAsync(dto.GroupId);

        // The trimmed key is written back so that the mapper, the validation and the stored row
        // all see the same code.
        dto.Code = trimmedCode;
        QcBlockageReasonDomain domain = QcBlockageReasonMapper.FromDtoToDomain(dto);
        // Validation runs before the entity is added, so a failure leaves the context unchanged.
        domain.Validate();

        DateTime now = DateTime.Now;

        QcBlockageReasonDB dbEntity = QcBlockageReasonMapper.FromDomainToDb(domain);
        dbEntity.CreatedTimestamp = now;
        dbEntity.CreatedUser = currentUser;
        dbEntity.ModifiedTimestamp = now;
        dbEntity.ModifiedUser = currentUser;

        beasContext.QcBlockageReasons.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // Reading back through Get returns the DTO with its joined group. FirstAsync throws if the
        // saved row cannot be found.
        return await Get().FirstAsync(x => x.Code.Trim() == trimmedCode);
    }

    public async Task<QcBlockageReasonDto> UpdateAsync(
        string code, QcBlockageReasonDto dto, string currentUser)
    {
        string trimmedCode = code.Trim();

        // This query tracks the entity so that the field copies below are saved.
        QcBlockageReasonDB? existing = await beasContext.QcBlockageReasons
            .FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);

        if (existing is null)
        {
            throw new KeyNotFoundException($"QC Blockage Reason '{trimmedCode}' not found.");
        }

        dto.GroupId = string.IsNullOrWhiteSpace(dto.GroupId) ? null : dto.GroupId.Trim();
        await EnsureGroupExistsAsync(dto.GroupId);

        dto.Code = trimmedCode;   // la chiave non si cambia
        QcBlockageReasonDomain domain = QcBlockageReasonMapper.FromDtoToDomain(dto);
        domain.Validate();

        // This mapped entity is only a source of values and is never attached; the tracked entity
        // receives them.
        QcBlockageReasonDB updated = QcBlockageReasonMapper.FromDomainToDb(domain);

        // Aggiorna solo gli attributi modificabili, mantenendo i dati di audit originali
        existing.Description = updated.Description;
        // Code and the Created audit pair are not copied, so the key and the original creation
        // data stay as stored.
        existing.GroupId = updated.GroupId;
        existing.Bitmap = updated.Bitmap;
        existing.ColorId = updated.ColorId;
        existing.QcOrder = updated.QcOrder;
        existing.Sample = updated.Sample;
        existing.Measurement = updated.Measurement;
        existing.ReleaseBlock = updated.ReleaseBlock;
        existing.ValidFrom = updated.ValidFrom;
        existing.ValidTo = updated.ValidTo;
        existing.ModifiedTimestamp = DateTime.Now;
        existing.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return await Get().FirstAsync(x => x.Code.Trim() == trimmedCode);
    }

    public async Task DeleteAsync(string code)
    {
        string trimmedCode = code.Trim();

        QcBlockageReasonDB? existing = await beasContext.QcBlockageReasons
            .FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);

        if (existing is null)
        {
            throw new KeyNotFoundException($"QC Blockage Reason '{trimmedCode}' not found.");
        }

        // Soft-check: non cancella se viene referenziato dalle entità transazionali
        // QC, dove BlockReasonId è una stringa nullable.
        bool hasQcOrder = await beasContext.QcOrders.AnyAsync(
            x => x.BlockReasonId != null && x.BlockReasonId.Trim() == trimmedCode);
        // The checks run in order: QC orders, then order lines, then measurements. The first
        // reference found decides which error message is thrown.
        if (hasQcOrder)
        {
            throw new InvalidOperationException(
                $"QC Blockage Reason '{trimmedCode}' is referenced by a QC Order and cannot be deleted.");
        }

        bool hasSample = await beasContext.QcOrderLines.AnyAsync(
            x => x.BlockReasonId != null && x.BlockReasonId.Trim() == trimmedCode);
        if (hasSample)
        {
            throw new InvalidOperationException(
                $"QC Blockage Reason '{trimmedCode}' is referenced by a Sample and cannot be deleted.");
        }

        bool hasMeasurement = await beasContext.QcOrderMeasurements.AnyAsync(
            x => x.BlockReasonId != null && x.BlockReasonId.Trim() == trimmedCode);
        if (hasMeasurement)
        {
            throw new InvalidOperationException(
                $"QC Blockage Reason '{trimmedCode}' is referenced by a Measurement and cannot be deleted.");
        }

        // The delete is reached only when none of the three tables references the trimmed code.
        beasContext.QcBlockageReasons.Remove(existing);
        await beasContext.SaveChangesAsync();
    }

    // Verifica che un eventuale GroupId referenziato esista.
    private async Task EnsureGroupExistsAsync(string? groupId)
    {
        // Null, empty or whitespace means no group, which is allowed.
        if (string.IsNullOrWhiteSpace(groupId))
        {
            return;
        }

        string trimmedGroupId = groupId.Trim();
        // The supplied id is trimmed, but stored group codes are compared as they are.
        bool exists = await beasContext.QcGroups.AnyAsync(x => x.Code == trimmedGroupId);
        if (!exists)
        {
            throw new InvalidOperationException(
                $"QC Group '{trimmedGroupId}' does not exist.");
        }
    }
}
