/*
 * Manages QC valuations through the EF context. Create and update map the DTO to a domain object,
 * validate it, check the group, then map it to a database entity. Delete refuses when any QC
 * order, order line or order measurement still refers to the valuation id. Create and update
 * return the saved row by reading it back through Get.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcValuation;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Models.QcValuation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.QcGroups;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcValuations;

public partial class QcValuationsService(BeasDbContext beasContext) : IQcValuationsRepository
{
    public Task<QcValuationDto?> GetByKeyAsync(string valuationId)
    {
        return Get().FirstOrDefaultAsync(x => x.ValuationId == valuationId);
    }

    public async Task<QcValuationDto> CreateAsync(QcValuationDto dto, string currentUser)
    {
        // The id is trimmed for the duplicate check, and it is written back into dto so the domain
        // and database entities carry the trimmed id.
        var trimmedId = dto.ValuationId.Trim();

        if (await beasContext.QcValuations.AnyAsync(x => x.ValuationId == trimmedId))
            throw new AlreadyExistsException("QC_VALUATION", trimmedId);

        dto.ValuationId = trimmedId;

        var domain = QcValuationMapper.FromDtoToDomain(dto);
        // Validate throws before any group lookup or write, so an invalid valuation never reaches
        // the database.
        domain.Validate();
        await QcGroupExistence.EnsureExistsAsync(beasContext, domain.GroupId);

        var now = DateTime.Now;
        var dbEntity = QcValuationMapper.FromDomainToDb(domain);
        dbEntity.CreatedTimestamp = now;
        dbEntity.CreatedUser = currentUser;
        dbEntity.ModifiedTimestamp = now;
        dbEntity.ModifiedUser = currentUser;

        beasContext.QcValuations.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        return await Get().FirstAsync(x => x.ValuationId == trimmedId);
    }

    public async Task<QcValuationDto> UpdateAsync(string valuationId, QcValuationDto dto, string currentUser)
    {
        var dbEntity = await beasContext.QcValuations
            .FirstOrDefaultAsync(x => x.ValuationId == valuationId);

        if (dbEntity is null)
            throw new EntityNotFoundException("QC_VALUATION", valuationId);

        // The id from the call overrides any id in the body, so an update cannot rename a
        // valuation.
        dto.ValuationId = valuationId;

        var domain = QcValuationMapper.FromDtoToDomain(dto);
        domain.Validate();
        await QcGroupExistence.EnsureExistsAsync(beasContext, domain.GroupId);

        // Only the listed fields are copied from the mapped entity. The id and the created fields
        // keep their stored values.
        var incoming = QcValuationMapper.FromDomainToDb(domain);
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
        var dbEntity = await beasContext.QcValuations
            .FirstOrDefaultAsync(x => x.ValuationId == valuationId);

        if (dbEntity is null)
            throw new EntityNotFoundException("QC_VALUATION", valuationId);

        // The lookup above matched the id untrimmed. The usage check gets a trimmed id because it
        // compares against trimmed column values.
        if (await IsUsedOnQcOrdersAsync(valuationId.Trim()))
            throw new EntityInUseException("QC_VALUATION", [valuationId], "QC_ORDER");

        beasContext.QcValuations.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    // Checks whether the valuation is referenced by a QC order, a QC order line or a QC order measurement.
    private async Task<bool> IsUsedOnQcOrdersAsync(string valuationId)
    {
        // The checks short-circuit. Order lines are queried only if no order matched, and
        // measurements only if neither matched, so there are at most three queries.
        var used = await beasContext.QcOrders
                       .AnyAsync(x => x.Valuation != null && x.Valuation.Trim() == valuationId)
                   || await beasContext.QcOrderLines
                       .AnyAsync(x => x.ValuationId != null && x.ValuationId.Trim() == valuationId);
        return used || await beasContext.QcOrderMeasurements
            .AnyAsync(x => x.ValuationId != null && x.ValuationId.Trim() == valuationId);
    }
}
