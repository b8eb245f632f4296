/*
 * Create, read, update and delete for QC groups over the shared BeasDbContext. Every read goes
 * through Get, which projects rows to DTOs without tracking, and Create and Update also return
 * their result by re-reading through Get. Writes first map the DTO to a domain object and call
 * Validate, then copy the mapped values onto the stored row with user and timestamp stamps before
 * SaveChangesAsync. Delete refuses when any of four dependent tables still refers to the group.
 */
using BeasBusiness.Mappings.Entities.QcGroup;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;

namespace BeasBusiness.Services.Implementations.Entities.QcGroups;

public partial class QcGroupsService : IQcGroupsRepository
{
    /// <summary>
    /// Untracked projection through QcGroupMapper.FromDbToDto, so callers can compose further
    /// filters and EF translates the whole query.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.QcGroup.QcGroupDto> Get() => beasContext.QcGroups.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.QcGroup.QcGroupMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public QcGroupsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<QcGroupDto?> GetByKeyAsync(string code) =>
        Get().FirstOrDefaultAsync(x => x.Code == code);

    public async Task<QcGroupDto> CreateAsync(QcGroupDto dto, string currentUser)
    {
        // The code is trimmed before the duplicate check and written back into the DTO, so " G1 "
        // is checked, stored and re-read as "G1".
        var trimmedCode = dto.Code.Trim();

        var exists = await beasContext.QcGroups
                                      .AnyAsync(x => x.Code == trimmedCode);

        if (exists)
        {
            throw new AlreadyExistsException("QC_GROUP", trimmedCode);
        }

        dto.Code = trimmedCode;

        var domain = QcGroupMapper.FromDtoToDomain(dto);
        domain.Validate();

        // One shared timestamp makes the created and modified stamps identical on a new row.
        var timestamp = DateTime.Now;

        var db = QcGroupMapper.FromDomainToDb(domain);
        db.CreatedTimestamp = timestamp;
        db.CreatedUser = currentUser;
        db.ModifiedTimestamp = timestamp;
        db.ModifiedUser = currentUser;

        beasContext.QcGroups.Add(db);
        await beasContext.SaveChangesAsync();

        // Re-reading through Get returns the mapped form of the stored row rather than the input
        // DTO.
        return await Get().FirstAsync(x => x.Code == trimmedCode);
    }

    public async Task<QcGroupDto> UpdateAsync(string code, QcGroupDto dto, string currentUser)
    {
        var db = await beasContext.QcGroups
                                  .FirstOrDefaultAsync(x => x.Code == code);

        if (db is null)
        {
            throw new EntityNotFoundException("QC_GROUP", code);
        }

        // The route code overrides any code in the body, so an update cannot change the key.
        dto.Code = code;

        var domain = QcGroupMapper.FromDtoToDomain(dto);
        domain.Validate();

        // Only Description, Bitmap and ColorId are copied onto the tracked row, so the created
        // user and timestamp keep their original values.
        var updated = QcGroupMapper.FromDomainToDb(domain);
        db.Description = updated.Description;
        db.Bitmap = updated.Bitmap;
        db.ColorId = updated.ColorId;
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return await Get().FirstAsync(x => x.Code == code);
    }

    public async Task DeleteAsync(string code)
    {
        var db = await beasContext.QcGroups
                                  .FirstOrDefaultAsync(x => x.Code == code);

        if (db is null)
        {
            throw new EntityNotFoundException("QC_GROUP", code);
        }

        // The checks run in order (templates, valuations, inspection plans, blockage reasons); the
        // first match throws naming only that table, and nothing is removed.
        var inUseByTemplate = await beasContext.QcTemplates.AnyAsync(x => x.GroupId == code);
        if (inUseByTemplate)
        {
            throw new EntityInUseException("QC_GROUP", new object[] { code }, new[] { "QC_TEMPLATE" });
        }

        var inUseByValuation = await beasContext.QcValuations.AnyAsync(x => x.GroupId == code);
        if (inUseByValuation)
        {
            throw new EntityInUseException("QC_GROUP", new object[] { code }, new[] { "QC_VALUATION" });
        }

        var inUseByInspectionPlan = await beasContext.QcInspectionPlans.AnyAsync(x => x.GroupId == code);
        if (inUseByInspectionPlan)
        {
            throw new EntityInUseException("QC_GROUP", new object[] { code }, new[] { "QC_INSPECTION_PLAN" });
        }

        var inUseByBlockageReason = await beasContext.QcBlockageReasons.AnyAsync(x => x.GroupId == code);
        if (inUseByBlockageReason)
        {
            throw new EntityInUseException("QC_GROUP", new object[] { code }, new[] { "QC_BLOCKAGE_REASON" });
        }

        beasContext.QcGroups.Remove(db);
        await beasContext.SaveChangesAsync();
    }
}
