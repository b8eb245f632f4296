/*
 * Creates, reads, updates and deletes complaint types in BeasDbContext, matched by code after
 * trimming both the stored value and the given key. Get projects untracked rows into DTOs, and
 * every method returns its results through it. Create and update map the DTO to a domain object,
 * validate it, then map it to a database entity and stamp the audit fields before saving. Update
 * copies only the description and the three applicability flags onto the tracked row. Delete is
 * refused while any complaint type line still uses the code.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ComplaintType;
using BeasBusiness.Models.Complaint.ComplaintTypeLine;
using BeasBusiness.Models.ComplaintType;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.ComplaintTypes
{
    public partial class ComplaintTypesService : IComplaintTypesRepository
    {
        /// <summary>
        /// Untracked query projected to DTOs; callers can add filters before it runs, and the write
        /// methods reuse it to reload what they saved.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.ComplaintType.ComplaintTypeDto> Get() => beasContext.ComplaintTypes.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ComplaintType.ComplaintTypeMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ComplaintTypesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public Task<ComplaintTypeDto?> GetByKeyAsync(string code)
        {
            var trimmedCode = code.Trim();
            // Both sides are trimmed, so a stored "A1  " matches the key " A1".
            return Get().FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);
        }

        public async Task<ComplaintTypeDto> CreateAsync(ComplaintTypeDto dto, string currentUser)
        {
            var trimmedCode = dto.Code.Trim();

            // The duplicate check uses the same trimmed comparison, so "A1" cannot be created
            // while "A1 " exists.
            if (await beasContext.ComplaintTypes.AnyAsync(x => x.Code.Trim() == trimmedCode))
                throw new AlreadyExistsException("COMPLAINT_TYPE", trimmedCode);

            // The code is stored trimmed, so later lookups need no padding on either side.
            dto.Code = trimmedCode;

            var domain = ComplaintTypeMapper.FromDtoToDomain(dto);
            domain.Validate();

            // One timestamp for both fields, so on insert the created and modified times are
            // equal.
            var now = DateTime.Now;
            var db = ComplaintTypeMapper.FromDomainToDb(domain);
            db.CreatedTimestamp = now;
            db.CreatedUser = currentUser;
            db.ModifiedTimestamp = now;
            db.ModifiedUser = currentUser;

            beasContext.ComplaintTypes.Add(db);
            await beasContext.SaveChangesAsync();

            return await Get().FirstAsync(x => x.Code.Trim() == trimmedCode);
        }

        public async Task<ComplaintTypeDto> UpdateAsync(string code, ComplaintTypeDto dto, string currentUser)
        {
            var trimmedCode = code.Trim();
            var db = await beasContext.ComplaintTypes.FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);

            if (db == null)
                throw new EntityNotFoundException("COMPLAINT_TYPE", trimmedCode);

            // The key wins over any code in the body, so an update cannot rename a type.
            dto.Code = trimmedCode;

            var domain = ComplaintTypeMapper.FromDtoToDomain(dto);
            domain.Validate();

            var source = ComplaintTypeMapper.FromDomainToDb(domain);
            db.Description = source.Description;
            db.ForSales = source.ForSales;
            db.ForPurchase = source.ForPurchase;
            db.ForInternal = source.ForInternal;
            db.ModifiedTimestamp = DateTime.Now;
            db.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return await Get().FirstAsync(x => x.Code.Trim() == trimmedCode);
        }

        public async Task DeleteAsync(string code)
        {
            var trimmedCode = code.Trim();
            var db = await beasContext.ComplaintTypes.FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);

            if (db == null)
                throw new EntityNotFoundException("COMPLAINT_TYPE", trimmedCode);

            // Lines with a null code are skipped; any other line using this code blocks the delete
            // with an in-use error that names COMPLAINT.
            if (await beasContext.ComplaintTypeLines.AnyAsync(x => x.ComplaintTypeCode != null && x.ComplaintTypeCode.Trim() == trimmedCode))
                throw new EntityInUseException("COMPLAINT_TYPE", new object[] { trimmedCode }, new[] { "COMPLAINT" });

            beasContext.ComplaintTypes.Remove(db);
            await beasContext.SaveChangesAsync();
        }
    }
}
