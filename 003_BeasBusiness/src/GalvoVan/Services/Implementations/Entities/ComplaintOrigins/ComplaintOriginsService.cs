/*
 * Manages complaint origin records and matches codes after trimming both the stored value and the
 * given one. Get projects rows into untracked DTOs. Create and update trim the code, validate it
 * through the domain model, stamp the user and time, save, and then re-read the row through Get.
 * Delete is refused while any complaint origin line still refers to the code.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ComplaintOrigin;
using BeasBusiness.Models.Complaint.ComplaintOriginLine;
using BeasBusiness.Models.ComplaintOrigin;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ComplaintOrigins
{
    public partial class ComplaintOriginsService : IComplaintOriginsRepository
    {
        public IQueryable<global::BeasBusiness.Models.ComplaintOrigin.ComplaintOriginDto> Get() => beasContext.ComplaintOrigins.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ComplaintOrigin.ComplaintOriginMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ComplaintOriginsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public Task<ComplaintOriginDto?> GetByKeyAsync(string code)
        {
            var trimmedCode = code.Trim();
            return Get().FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);
        }

        public async Task<ComplaintOriginDto> CreateAsync(ComplaintOriginDto dto, string currentUser)
        {
            var trimmedCode = dto.Code.Trim();
            // The duplicate check compares trimmed codes, so " A" and "A" count as the same origin
            // and AlreadyExistsException is thrown.
            if (await beasContext.ComplaintOrigins.AnyAsync(x => x.Code.Trim() == trimmedCode))
            {
                throw new AlreadyExistsException("COMPLAINT_ORIGIN", trimmedCode);
            }

            // The trimmed code is written back into the caller's DTO before mapping, so the stored
            // key has no outer spaces.
            dto.Code = trimmedCode;
            var domain = ComplaintOriginMapper.FromDtoToDomain(dto);
            domain.Validate();

            // One timestamp fills both the created and modified fields, so a new row shows them
            // equal.
            var now = DateTime.Now;
            var entity = ComplaintOriginMapper.FromDomainToDb(domain);
            entity.CreatedTimestamp = now;
            entity.CreatedUser = currentUser;
            entity.ModifiedTimestamp = now;
            entity.ModifiedUser = currentUser;

            beasContext.ComplaintOrigins.Add(entity);
            await beasContext.SaveChangesAsync();

            // FirstAsync throws if the saved row cannot be found again by its trimmed code.
            return await Get().FirstAsync(x => x.Code.Trim() == trimmedCode);
        }

        public async Task<ComplaintOriginDto> UpdateAsync(string code, ComplaintOriginDto dto, string currentUser)
        {
            var trimmedCode = code.Trim();
            var entity = await beasContext.ComplaintOrigins.FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);
            if (entity is null)
            {
                throw new EntityNotFoundException("COMPLAINT_ORIGIN", trimmedCode);
            }

            // The code from the argument replaces any code in the DTO, so an update cannot change
            // the key.
            dto.Code = trimmedCode;
            var domain = ComplaintOriginMapper.FromDtoToDomain(dto);
            domain.Validate();
            var incoming = ComplaintOriginMapper.FromDomainToDb(domain);

            // Only the description, the three usage flags and the modified stamps change; the
            // created fields keep their stored values.
            entity.Description = incoming.Description;
            entity.ForSales = incoming.ForSales;
            entity.ForPurchase = incoming.ForPurchase;
            entity.ForInternal = incoming.ForInternal;
            entity.ModifiedTimestamp = DateTime.Now;
            entity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return await Get().FirstAsync(x => x.Code.Trim() == trimmedCode);
        }

        public async Task DeleteAsync(string code)
        {
            var trimmedCode = code.Trim();
            var entity = await beasContext.ComplaintOrigins.FirstOrDefaultAsync(x => x.Code.Trim() == trimmedCode);
            if (entity is null)
            {
                throw new EntityNotFoundException("COMPLAINT_ORIGIN", trimmedCode);
            }

            // Lines with a null origin code are skipped; any line whose trimmed code matches
            // blocks the delete with EntityInUseException.
            if (await beasContext.ComplaintOriginLines.AnyAsync(x => x.ComplaintOriginCode != null && x.ComplaintOriginCode.Trim() == trimmedCode))
            {
                throw new EntityInUseException("COMPLAINT_ORIGIN", new object[] { trimmedCode }, new[] { "COMPLAINT" });
            }

            beasContext.ComplaintOrigins.Remove(entity);
            await beasContext.SaveChangesAsync();
        }
    }
}
