/*
 * Create, read, update and delete for QC valuations keyed by ValuationId. Reads come from Get(),
 * which left-joins each valuation to its QC group and maps the pair to a DTO inside the query.
 * Writes map the DTO to a domain object, call Validate on it, and then map it to a database
 * entity. Create and update re-read the result through Get() so the returned DTO includes the
 * joined group data.
 */
using LinqKit;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcValuation;
using BeasBusiness.Models.QcValuation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcValuations;

public partial class QcValuationsService : IQcValuationsRepository
{
    /// <summary>
    /// Left join on GroupId = QcGroups.Code: DefaultIfEmpty keeps valuations with no matching group
    /// and passes null as grp to the mapper. AsExpandable lets LinqKit inline the mapper
    /// expression's Invoke into the query, so the projection is translated into the query instead
    /// of run in memory.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.QcValuation.QcValuationDto> Get() => from v in beasContext.QcValuations.AsNoTracking().AsExpandable() join g in beasContext.QcGroups.AsNoTracking() on v.GroupId equals g.Code into groups from grp in groups.DefaultIfEmpty() select global::BeasBusiness.Mappings.Entities.QcValuation.QcValuationMapper.FromDbToDto.Invoke(v, grp);
    private readonly BeasDbContext beasContext;

    public QcValuationsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Exact match on the key as given, with no trimming.
    /// </summary>
    public Task<QcValuationDto?> GetByKeyAsync(string valuationId)
    {
        return Get().FirstOrDefaultAsync(x => x.ValuationId == valuationId);
    }

    public async Task<QcValuationDto> CreateAsync(QcValuationDto dto, string currentUser)
    {
        // The trimmed ID is used for the duplicate check, the stored key and the read-back.
        string trimmedId = dto.ValuationId.Trim();
        if (await beasContext.QcValuations.AnyAsync(x => x.ValuationId == trimmedId))
        {
            throw new InvalidOperationException($"QC Valuation '{trimmedId}' already exists.");
        }

        // Writes the trimmed ID back into the caller's DTO, so the domain object and the database
        // entity are built with the cleaned key.
        dto.ValuationId = trimmedId;

        QcValuationDomain domain = QcValuationMapper.FromDtoToDomain(dto);
        // Called before the database entity is built or added, so nothing reaches the context
        // before validation.
        domain.Validate();

        DateTime now = DateTime.Now;
        QcValuationDB dbEntity = QcValuationMapper.FromDomainToDb(domain);
        dbEntity.CreatedTimestamp = now;
        dbEntity.CreatedUser = currentUser;
        dbEntity.ModifiedTimestamp = now;
        dbEntity.ModifiedUser = currentUser;

        beasContext.QcValuations.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // Re-queried through Get() so the result carries the joined group data.
        return await Get().FirstAsync(x => x.ValuationId == trimmedId);
    }

    public async Task<QcValuationDto> UpdateAsync(string valuationId, QcValuationDto dto, string currentUser)
    {
        QcValuationDB? dbEntity = await beasContext.QcValuations
            .FirstOrDefaultAsync(x => x.ValuationId == valuationId);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"QC Valuation with ID '{valuationId}' not found.");
        }

        // Overwrites any ID in the body with the key being updated, so the validated domain object
        // always refers to this row.
        dto.ValuationId = valuationId;

        QcValuationDomain domain = QcValuationMapper.FromDtoToDomain(dto);
        domain.Validate();

        // The entity is built only to carry validated values, and only the fields copied below are
        // taken from it. ValuationId and the created fields on the tracked row stay as they were.
        QcValuationDB incoming = QcValuationMapper.FromDomainToDb(domain);
        dbEntity.Description = incoming.Description;
        dbEntity.GroupId = incoming.GroupId;
        dbEntity.Bitmap = incoming.Bitmap;
        dbEntity.ColorId = incoming.ColorId;
        dbEntity.InOrder = incoming.InOrder;
        dbEntity.InMeasuring = incoming.InMeasuring;
        dbEntity.InMeasuringPos = incoming.InMeasuringPos;
        dbEntity.FromDate = incoming.FromDate;
        dbEntity.ToDate = incoming.ToDate;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return await Get().FirstAsync(x => x.ValuationId == valuationId);
    }

    public async Task DeleteAsync(string valuationId)
    {
        QcValuationDB? dbEntity = await beasContext.QcValuations
            .FirstOrDefaultAsync(x => x.ValuationId == valuationId);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"QC Valuation with ID '{valuationId}' not found.");
        }

        beasContext.QcValuations.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
