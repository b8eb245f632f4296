using GalvoVan.Data;
using GalvoVan.Mappings.Entities.QcValuation;
using GalvoVan.Models.QcOrder;
using GalvoVan.Models.QcOrder.QcOrderLine;
using GalvoVan.Models.QcOrder.QcOrderMeasurement;
using GalvoVan.Models.QcValuation;
using GalvoVan.Others.Exceptions;
using GalvoVan.Services.Implementations.Entities.QcGroups;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.QcValuations;

public partial class QcValuationsService(BriletroDbContext briletroContext) : IQcValuationsRepository
{
    public Task<QcValuationDto?> GetByKeyAsync(string valuationId)
    {
        return Get().FirstOrDefaultAsync(x => x.ValuationId == valuationId);
    }

    public async Task<QcValuationDto> CreateAsync(QcValuationDto dto, string currentUser)
    {
        // The id is trimmed before the duplicate check so padded input cannot create a second row
        // with the same code.
        var trimmedId = dto.ValuationId.Trim();

        if (await briletroContext.QcValuations.AnyAsync(x => x.ValuationId == trimmedId))
            throw new AlreadyExistsException("QC_VALUATION", trimmedId);

        // The trimmed id is written back so the mapped domain object and the reread below use the
        // same key.
        dto.ValuationId = trimmedId;

        var domain = QcValuationMapper.FromDtoToDomain(dto);
        // Validation and the group check run before any change is tracked, so a failure leaves the
        // context untouched.
        domain.Validate();
        await QcGroupExistence.EnsureExistsAsync(briletroContext, domain.GroupId);

        var now = DateTime.Now;
        var dbEntity = QcValuationMapper.FromDomainToDb(domain);
        dbEntity.CreatedTimestamp = now;
        dbEntity.CreatedUser = currentUser;
        dbEntity.ModifiedTimestamp = now;
        dbEntity.ModifiedUser = currentUser;

        briletroContext.QcValuations.Add(dbEntity);
        await briletroContext.SaveChangesAsync();

        // Reread through Get so the caller receives the same projection as the read endpoints.
        return await Get().FirstAsync(x => x.ValuationId == trimmedId);
    }

    public async Task<QcValuationDto> UpdateAsync(string valuationId, QcValuationDto dto, string currentUser)
    {
        var dbEntity = await briletroContext.QcValuations
            .FirstOrDefaultAsync(x => x.ValuationId == valuationId);

        if (dbEntity is null)
            throw new EntityNotFoundException("QC_VALUATION", valuationId);

        // The route key wins over any id in the body, so an update can never rename the valuation.
        dto.ValuationId = valuationId;

        var domain = QcValuationMapper.FromDtoToDomain(dto);
        domain.Validate();
        await QcGroupExistence.EnsureExistsAsync(briletroContext, domain.GroupId);

        var incoming = QcValuationMapper.FromDomainToDb(domain);
        // Only these fields are copied; creation stamps and the key keep their stored values.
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
        await briletroContext.SaveChangesAsync();

        return await Get().FirstAsync(x => x.ValuationId == valuationId);
    }

    public async Task DeleteAsync(string valuationId)
    {
        var dbEntity = await briletroContext.QcValuations
            .FirstOrDefaultAsync(x => x.ValuationId == valuationId);

        if (dbEntity is null)
            throw new EntityNotFoundException("QC_VALUATION", valuationId);

        // The trimmed id is used for the usage check, while the lookup above matches the id
        // exactly as given.
        if (await IsUsedOnQcOrdersAsync(valuationId.Trim()))
            throw new EntityInUseException("QC_VALUATION", [valuationId], "QC_ORDER");

        briletroContext.QcValuations.Remove(dbEntity);
        await briletroContext.SaveChangesAsync();
    }

    // Checks whether the valuation is referenced by a QC order, a QC order line or a QC order measurement.
    private async Task<bool> IsUsedOnQcOrdersAsync(string valuationId)
    {
        // Stored references are trimmed before comparing, so padded values in the order tables
        // still count as usage.
        var used = await briletroContext.QcOrders
                       .AnyAsync(x => x.Valuation != null && x.Valuation.Trim() == valuationId)
                   || await briletroContext.QcOrderLines
                       .AnyAsync(x => x.ValuationId != null && x.ValuationId.Trim() == valuationId);
        return used || await briletroContext.QcOrderMeasurements
            .AnyAsync(x => x.ValuationId != null && x.ValuationId.Trim() == valuationId);
    }
}
