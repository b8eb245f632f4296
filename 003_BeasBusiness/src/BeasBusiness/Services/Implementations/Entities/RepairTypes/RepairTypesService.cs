/*
 * Maintains repair types keyed by Code, comparing codes with both sides trimmed so padded and
 * unpadded values match. Writes pass through the domain model: the DTO is mapped to a domain
 * object, validated, then mapped to the database entity. The result is then read back through Get,
 * so callers receive the projected DTO. Deletion is refused while any complaint still references
 * the code.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.RepairType;
using BeasBusiness.Models.RepairType;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.RepairTypes
{
    public partial class RepairTypesService : IRepairTypesRepository
    {
        public IQueryable<global::BeasBusiness.Models.RepairType.RepairTypeDto> Get() => beasContext.RepairTypes.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.RepairType.RepairTypeMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public RepairTypesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public Task<RepairTypeDto?> GetByKeyAsync(string code)
        {
            string trimmedCode = code.Trim();
            // For example, input " R1" and a stored "R1  " both trim to "R1" and match.
            return Get().FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);
        }

        public async Task<RepairTypeDto> CreateAsync(RepairTypeDto dto, string currentUser)
        {
            string trimmedCode = dto.Code.Trim();

            if (await beasContext.RepairTypes.AnyAsync(x => x.Code.Trim() == trimmedCode))
            {
                throw new AlreadyExistsException("REPAIR_TYPE", trimmedCode);
            }

            // Writes the trimmed code back into the caller's DTO, so validation and mapping see
            // "R1", and the caller's object is changed as well.
            dto.Code = trimmedCode;

            var domain = RepairTypeMapper.FromDtoToDomain(dto);
            // Validation runs before anything is added to the context.
            domain.Validate();

            var now = DateTime.Now;
            var dbEntity = RepairTypeMapper.FromDomainToDb(domain);
            dbEntity.CreatedTimestamp = now;
            dbEntity.CreatedUser = currentUser;
            dbEntity.ModifiedTimestamp = now;
            dbEntity.ModifiedUser = currentUser;

            beasContext.RepairTypes.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // Re-reading through Get returns the saved row as the projection maps it from the
            // database.
            return await Get().FirstAsync(x => x.Code.Trim() == trimmedCode);
        }

        public async Task<RepairTypeDto> UpdateAsync(string code, RepairTypeDto dto, string currentUser)
        {
            string trimmedCode = code.Trim();

            var dbEntity = await beasContext.RepairTypes
                .FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);

            if (dbEntity == null)
            {
                throw new EntityNotFoundException("REPAIR_TYPE", trimmedCode);
            }

            // The code from the key argument replaces any code in the body, so an update cannot
            // rename a repair type.
            dto.Code = trimmedCode;

            var domain = RepairTypeMapper.FromDtoToDomain(dto);
            domain.Validate();

            var mapped = RepairTypeMapper.FromDomainToDb(domain);
            // Only the description and the three For flags are copied from the mapped entity, plus
            // the modified audit fields; all other columns keep their stored values.
            dbEntity.Description = mapped.Description;
            dbEntity.ForSales = mapped.ForSales;
            dbEntity.ForPurchase = mapped.ForPurchase;
            dbEntity.ForInternal = mapped.ForInternal;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return await Get().FirstAsync(x => x.Code.Trim() == trimmedCode);
        }

        public async Task DeleteAsync(string code)
        {
            string trimmedCode = code.Trim();

            var db = await beasContext.RepairTypes
                .FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);

            if (db == null)
            {
                throw new EntityNotFoundException("REPAIR_TYPE", trimmedCode);
            }

            // A complaint whose RepairTypeCode trims to the same code blocks deletion; complaints
            // with a null code are skipped.
            bool inUse = await beasContext.Complaints
                .AnyAsync(x => x.RepairTypeCode != null && x.RepairTypeCode.Trim() == trimmedCode);
            if (inUse)
            {
                throw new EntityInUseException("REPAIR_TYPE", new object[] { trimmedCode }, new[] { "COMPLAINT" });
            }

            beasContext.RepairTypes.Remove(db);
            await beasContext.SaveChangesAsync();
        }
    }
}
