/*
 * Reads, creates, updates and deletes the personnel lines of a complaint, each keyed by complaint
 * id plus position id. Reads go through Get, an untracked query projected to DTOs, which is also
 * used to return the saved row after a write. Create and update map the DTO to a domain object,
 * validate it, check the referenced rows, then put values on a tracked entity. TouchComplaintAsync
 * then stamps the parent complaint and runs the one SaveChangesAsync that commits both the line
 * and the stamp. Delete removes the row and saves directly, with no stamp on the parent.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Complaint.ComplaintPersonnelLine;
using BeasBusiness.Models.Complaint;
using BeasBusiness.Models.Complaint.ComplaintPersonnelLine;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.Complaints.ComplaintPersonnelLines
{
    /// <summary>
    /// Implementation of <see cref="IComplaintPersonnelLinesRepository"/> against the
    /// 'COMPLAINT_PERSONNEL_LINE' table (composite key COMPLAINT_ID + POSITION_ID).
    /// </summary>
    public partial class ComplaintPersonnelLinesService : IComplaintPersonnelLinesRepository
    {
        /// <summary>
        /// Untracked, composable projection: callers can add filters before it runs, and rereads
        /// after a save return database values rather than tracked entities.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Complaint.ComplaintPersonnelLine.ComplaintPersonnelLineDto> Get() => beasContext.ComplaintPersonnelLines.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Complaint.ComplaintPersonnelLine.ComplaintPersonnelLineMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ComplaintPersonnelLinesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public Task<ComplaintPersonnelLineDto> GetByKeyAsync(int complaintId, int positionId)
        {
            // Yields null when no line has this complaint and position pair.
            return Get().FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);
        }

        public async Task<ComplaintPersonnelLineDto> CreateAsync(ComplaintPersonnelLineDto dto, string currentUser)
        {
            var domain = ComplaintPersonnelLineMapper.FromDtoToDomain(dto);
            domain.Validate();

            // These checks run before anything is added to the context, so a missing complaint or
            // personnel throws with nothing pending.
            await EnsureComplaintExistsAsync(domain.ComplaintId);
            await EnsurePersonnelExistsAsync(domain.PersonnelCode);

            // Any position id sent in the DTO is replaced. With existing positions 1, 2 and 5 the
            // new line gets 6.
            domain.PositionId = await NextPositionIdAsync(domain.ComplaintId);

            var dbModel = ComplaintPersonnelLineMapper.FromDomainToDb(domain);
            beasContext.ComplaintPersonnelLines.Add(dbModel);
            // The new line is only written by the save inside this call, so the read below must
            // come after it.
            await TouchComplaintAsync(domain.ComplaintId, currentUser);

            // FirstAsync throws if the row is absent; it was saved just above, so it is expected
            // to be found.
            return await Get().FirstAsync(x => x.ComplaintId == dbModel.ComplaintId && x.PositionId == dbModel.PositionId);
        }

        public async Task<ComplaintPersonnelLineDto> UpdateAsync(int complaintId, int positionId, ComplaintPersonnelLineDto dto, string currentUser)
        {
            // Loaded with tracking so that the property assignments below are picked up by the
            // later save.
            var dbModel = await beasContext.ComplaintPersonnelLines.FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);
            if (dbModel == null)
                throw new EntityNotFoundException("COMPLAINT_PERSONNEL_LINE", new object[] { complaintId, positionId });

            // The key from the arguments overrides the DTO's, so an update cannot move a line to
            // another complaint or position.
            dto.ComplaintId = complaintId;
            dto.PositionId = positionId;

            var domain = ComplaintPersonnelLineMapper.FromDtoToDomain(dto);
            domain.Validate();

            await EnsurePersonnelExistsAsync(domain.PersonnelCode);

            var updated = ComplaintPersonnelLineMapper.FromDomainToDb(domain);
            // Only these fields are copied; key columns on the tracked entity stay untouched.
            dbModel.PersonnelCode = updated.PersonnelCode;
            dbModel.InfoText = updated.InfoText;
            dbModel.SharePercent = updated.SharePercent;
            dbModel.Udf1 = updated.Udf1;
            dbModel.Udf2 = updated.Udf2;
            dbModel.Udf3 = updated.Udf3;
            dbModel.Udf4 = updated.Udf4;
            await TouchComplaintAsync(complaintId, currentUser);

            return await Get().FirstAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);
        }

        public async Task DeleteAsync(int complaintId, int positionId)
        {
            var dbModel = await beasContext.ComplaintPersonnelLines.FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);
            if (dbModel == null)
                throw new EntityNotFoundException("COMPLAINT_PERSONNEL_LINE", new object[] { complaintId, positionId });

            beasContext.ComplaintPersonnelLines.Remove(dbModel);
            // Unlike create and update, deletion leaves the parent complaint's modified stamp as
            // it was.
            await beasContext.SaveChangesAsync();
        }

        private async Task EnsureComplaintExistsAsync(int complaintId)
        {
            bool exists = await beasContext.Complaints.AsNoTracking().AnyAsync(x => x.Id == complaintId);
            if (!exists)
                throw new EntityNotFoundException("COMPLAINT", new object[] { complaintId });
        }

        private async Task EnsurePersonnelExistsAsync(string personnelCode)
        {
            // Null becomes empty, and both sides are trimmed, so " P1 " matches a stored "P1"; the
            // error reports the trimmed code.
            string trimmedCode = (personnelCode ?? string.Empty).Trim();
            bool exists = await beasContext.Personnel.AsNoTracking().AnyAsync(x => x.PersId.Trim() == trimmedCode);
            if (!exists)
                throw FieldValidationException.ReferenceNotFound(
                    "Personnel",
                    "PERSONNEL",
                    trimmedCode);
        }

        private async Task<int> NextPositionIdAsync(int complaintId)
        {
            // Casting to int? makes MaxAsync return null for a complaint with no lines instead of
            // throwing; ?? 0 then makes the first position 1.
            int max = await beasContext.ComplaintPersonnelLines
                .Where(x => x.ComplaintId == complaintId)
                .Select(x => (int?)x.PositionId)
                .MaxAsync() ?? 0;
            return max + 1;
        }

        /// <summary>
        /// Stamps MODIFIED_TIMESTAMP / MODIFIED_USER on the parent complaint.
        /// </summary>
        private async Task TouchComplaintAsync(int complaintId, string currentUser)
        {
            // A missing complaint only skips the stamp; SaveChangesAsync still runs and commits
            // any pending line changes. DateTime.Now gives local time.
            var complaint = await beasContext.Complaints.FirstOrDefaultAsync(x => x.Id == complaintId);
            if (complaint != null)
            {
                complaint.ModifiedTimestamp = DateTime.Now;
                complaint.ModifiedUser = currentUser;
            }
            await beasContext.SaveChangesAsync();
        }
    }
}
