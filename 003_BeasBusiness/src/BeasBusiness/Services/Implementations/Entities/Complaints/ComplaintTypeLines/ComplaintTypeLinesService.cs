/*
 * Reads, creates, updates and deletes the complaint type lines of a complaint, keyed by complaint
 * id plus position id, in the same flow as the personnel lines. Create and update also require the
 * chosen complaint type to suit the parent's kind. GetComplaintKindAsync reads that kind and
 * throws if the complaint is missing. EnsureComplaintTypeIsApplicableAsync fetches the type's
 * sales, purchase and internal flags and demands that the flag for that kind equal 1.
 * TouchComplaintAsync stamps the parent and performs the single save for create and update, while
 * delete saves on its own.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Complaint.ComplaintTypeLine;
using BeasBusiness.Models.Complaint;
using BeasBusiness.Models.Complaint.ComplaintTypeLine;
using BeasBusiness.Models.ComplaintType;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.Complaints.ComplaintTypeLines
{
    /// <summary>
    /// Implementation of <see cref="IComplaintTypeLinesRepository"/> against the
    /// 'COMPLAINT_TYPE_LINE' table (composite key COMPLAINT_ID + POSITION_ID).
    /// </summary>
    public partial class ComplaintTypeLinesService : IComplaintTypeLinesRepository
    {
        /// <summary>
        /// Untracked DTO projection used for lookups and for rereading rows after a save.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Complaint.ComplaintTypeLine.ComplaintTypeLineDto> Get() => beasContext.ComplaintTypeLines.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Complaint.ComplaintTypeLine.ComplaintTypeLineMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ComplaintTypeLinesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public Task<ComplaintTypeLineDto> GetByKeyAsync(int complaintId, int positionId)
        {
            // Yields null when no line matches the pair.
            return Get().FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);
        }

        public async Task<ComplaintTypeLineDto> CreateAsync(ComplaintTypeLineDto dto, string currentUser)
        {
            var domain = ComplaintTypeLineMapper.FromDtoToDomain(dto);
            domain.Validate();

            // The kind lookup doubles as the complaint-existence check and must precede the
            // applicability test, which needs the kind.
            int kind = await GetComplaintKindAsync(domain.ComplaintId);
            await EnsureComplaintTypeIsApplicableAsync(domain.ComplaintTypeCode, kind);

            // Next free position for this complaint; with no lines yet it is 1.
            domain.PositionId = await NextPositionIdAsync(domain.ComplaintId);

            var dbModel = ComplaintTypeLineMapper.FromDomainToDb(domain);
            beasContext.ComplaintTypeLines.Add(dbModel);
            // The save inside this call commits the added line and the parent stamp together.
            await TouchComplaintAsync(domain.ComplaintId, currentUser);

            return await Get().FirstAsync(x => x.ComplaintId == dbModel.ComplaintId && x.PositionId == dbModel.PositionId);
        }

        public async Task<ComplaintTypeLineDto> UpdateAsync(int complaintId, int positionId, ComplaintTypeLineDto dto, string currentUser)
        {
            // Tracked load so the assignments below are saved by TouchComplaintAsync.
            var dbModel = await beasContext.ComplaintTypeLines.FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);
            if (dbModel == null)
                throw new EntityNotFoundException("COMPLAINT_TYPE_LINE", new object[] { complaintId, positionId });

            // Key from the arguments wins over any key in the DTO.
            dto.ComplaintId = complaintId;
            dto.PositionId = positionId;

            var domain = ComplaintTypeLineMapper.FromDtoToDomain(dto);
            domain.Validate();

            // Applicability is checked against the complaint's current kind, so switching to a
            // type that does not suit it fails.
            int kind = await GetComplaintKindAsync(complaintId);
            await EnsureComplaintTypeIsApplicableAsync(domain.ComplaintTypeCode, kind);

            var updated = ComplaintTypeLineMapper.FromDomainToDb(domain);
            // Only these fields are copied; the key stays as loaded.
            dbModel.ComplaintTypeCode = updated.ComplaintTypeCode;
            dbModel.InfoText = updated.InfoText;
            dbModel.Udf1 = updated.Udf1;
            dbModel.Udf2 = updated.Udf2;
            dbModel.Udf3 = updated.Udf3;
            dbModel.Udf4 = updated.Udf4;
            await TouchComplaintAsync(complaintId, currentUser);

            return await Get().FirstAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);
        }

        public async Task DeleteAsync(int complaintId, int positionId)
        {
            var dbModel = await beasContext.ComplaintTypeLines.FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);
            if (dbModel == null)
                throw new EntityNotFoundException("COMPLAINT_TYPE_LINE", new object[] { complaintId, positionId });

            beasContext.ComplaintTypeLines.Remove(dbModel);
            // No parent stamp is written on delete.
            await beasContext.SaveChangesAsync();
        }

        private async Task<int> GetComplaintKindAsync(int complaintId)
        {
            var complaint = await beasContext.Complaints.AsNoTracking().FirstOrDefaultAsync(x => x.Id == complaintId);
            if (complaint == null)
                throw new EntityNotFoundException("COMPLAINT", new object[] { complaintId });
            // A null kind becomes 0, which matches no arm of the later switch, so no type is
            // applicable to it.
            return complaint.Kind.GetValueOrDefault();
        }

        private async Task EnsureComplaintTypeIsApplicableAsync(string complaintTypeCode, int kind)
        {
            // Null is treated as empty and both sides are trimmed before comparing codes.
            string trimmedCode = (complaintTypeCode ?? string.Empty).Trim();
            // Only the three flags are projected into the private carrier class instead of loading
            // the whole type row.
            var flags = await beasContext.ComplaintTypes.AsNoTracking()
                .Where(x => x.Code.Trim() == trimmedCode)
                .Select(x => new ComplaintTypeFlags
                {
                    ForSales = x.ForSales,
                    ForPurchase = x.ForPurchase,
                    ForInternal = x.ForInternal
                })
                .FirstOrDefaultAsync();
            if (flags == null)
                throw FieldValidationException.ReferenceNotFound(
                    "ComplaintType",
                    "COMPLAINT_TYPE",
                    trimmedCode);

            // Kind 1 reads ForSales, 2 ForPurchase, 3 ForInternal, and anything else gives null.
            // Example: kind 2 with ForPurchase 1 passes, while ForPurchase 0 or null fails.
            int? applicable = kind switch
            {
                1 => flags.ForSales,
                2 => flags.ForPurchase,
                3 => flags.ForInternal,
                _ => null
            };
            // Only an exact 1 counts as applicable; null is read as 0 and rejected.
            if (applicable.GetValueOrDefault() != 1)
                throw new InvalidOperationException($"Complaint Type '{trimmedCode}' is not applicable to a {DescribeKind(kind)} complaint.");
        }

        private static string DescribeKind(int kind)
        {
            // Values not defined in ComplaintKind, such as 0 from a null kind, are described as
            // "kind-less"; otherwise the enum member name is used.
            if (!Enum.IsDefined(typeof(ComplaintKind), kind))
                return "kind-less";
            return ((ComplaintKind)kind).ToString();
        }

        private async Task<int> NextPositionIdAsync(int complaintId)
        {
            // The int? cast lets an empty set give null, so ?? 0 yields 1 for the first line.
            int max = await beasContext.ComplaintTypeLines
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
            // Missing complaint skips the stamp, but the save still commits pending changes.
            var complaint = await beasContext.Complaints.FirstOrDefaultAsync(x => x.Id == complaintId);
            if (complaint != null)
            {
                complaint.ModifiedTimestamp = DateTime.Now;
                complaint.ModifiedUser = currentUser;
            }
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Holds the projected flags; nullable ints let a null column reach the applicability
        /// check, which treats it as not applicable.
        /// </summary>
        private sealed class ComplaintTypeFlags
        {
            public int? ForSales { get; init; }
            public int? ForPurchase { get; init; }
            public int? ForInternal { get; init; }
        }
    }
}
