/*
 * Creates, reads, updates and deletes complaints, keyed by integer id. Create and update map the
 * DTO to a domain object and validate it. They then check that any repair type is flagged for the
 * complaint's kind, and only then write the database entity. Create stamps audit fields, inserts,
 * and fills an empty DocumentNumber from the new id with a second save. Update keeps the stored
 * kind and copies a fixed field list onto the tracked row. Delete removes the complaint's lines
 * and attachments along with it in one save.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Complaint;
using BeasBusiness.Models.Complaint;
using BeasBusiness.Models.RepairType;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.Complaints
{
    public partial class ComplaintsService : IComplaintsRepository
    {
        /// <summary>
        /// Untracked DTO projection; single lookups and the reload after each write go through it.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Complaint.ComplaintDto> Get() => beasContext.Complaints.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Complaint.ComplaintMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ComplaintsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Returns null when no complaint has the id.
        /// </summary>
        public Task<ComplaintDto?> GetByKeyAsync(int id)
        {
            return Get().FirstOrDefaultAsync(x => x.Id == id);
        }

        public async Task<ComplaintDto> CreateAsync(ComplaintDto dto, string currentUser)
        {
            var domain = ComplaintMapper.FromDtoToDomain(dto);
            // The defaults are set before Validate, so validation sees them; values the caller
            // supplied are kept.
            domain.CreateDate ??= DateTime.Now;
            domain.CreateUser ??= currentUser;
            domain.Validate();
            await EnsureRepairTypeIsApplicableAsync(domain.RepairTypeCode, domain.Kind);

            var now = DateTime.Now;
            var db = ComplaintMapper.FromDomainToDb(domain);
            // A client-supplied id is discarded; the id read after the save comes from the insert.
            db.Id = 0;
            db.CreatedTimestamp = now;
            db.CreatedUser = currentUser;
            db.ModifiedTimestamp = now;
            db.ModifiedUser = currentUser;

            beasContext.Complaints.Add(db);
            await beasContext.SaveChangesAsync();

            // The document number needs the new id, which only exists after the first save, so a
            // second save is required. Id 42 becomes "42", formatted with the invariant culture.
            if (string.IsNullOrWhiteSpace(db.DocumentNumber))
            {
                db.DocumentNumber = db.Id.ToString(CultureInfo.InvariantCulture);
                await beasContext.SaveChangesAsync();
            }

            return await Get().FirstAsync(x => x.Id == db.Id);
        }

        public async Task<ComplaintDto> UpdateAsync(int id, ComplaintDto dto, string currentUser)
        {
            var db = await beasContext.Complaints.FirstOrDefaultAsync(x => x.Id == id);

            if (db == null)
                throw new EntityNotFoundException("COMPLAINT", id);

            // The route id overrides the body, and the kind is forced to the stored one (0 when
            // null). A kind sent in the body is therefore ignored, and the applicability check
            // uses the stored kind.
            dto.Id = id;
            dto.Kind = db.Kind.GetValueOrDefault();

            var domain = ComplaintMapper.FromDtoToDomain(dto);
            domain.Validate();
            await EnsureRepairTypeIsApplicableAsync(domain.RepairTypeCode, domain.Kind);

            // Id, Kind, DocumentNumber, CreateUser and the created audit fields are not in the
            // copied list, so they keep their stored values.
            CopyWritableFields(ComplaintMapper.FromDomainToDb(domain), db);
            db.ModifiedTimestamp = DateTime.Now;
            db.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return await Get().FirstAsync(x => x.Id == id);
        }

        public async Task DeleteAsync(int id)
        {
            var db = await beasContext.Complaints.FirstOrDefaultAsync(x => x.Id == id);

            if (db == null)
                throw new EntityNotFoundException("COMPLAINT", id);

            // RemoveRange enumerates each query, loading the child rows. All removals, the
            // complaint included, are committed by the single save below.
            beasContext.ComplaintTypeLines.RemoveRange(beasContext.ComplaintTypeLines.Where(x => x.ComplaintId == id));
            beasContext.ComplaintOriginLines.RemoveRange(beasContext.ComplaintOriginLines.Where(x => x.ComplaintId == id));
            beasContext.ComplaintPersonnelLines.RemoveRange(beasContext.ComplaintPersonnelLines.Where(x => x.ComplaintId == id));
            beasContext.ComplaintAttachments.RemoveRange(beasContext.ComplaintAttachments.Where(x => x.ComplaintId == id));
            beasContext.Complaints.Remove(db);

            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// A blank code skips the check. An unknown code raises a reference-not-found validation
        /// error. Otherwise the flag for the given kind must be exactly 1: a Purchase complaint
        /// whose repair type has ForPurchase 0 or null is rejected.
        /// </summary>
        private async Task EnsureRepairTypeIsApplicableAsync(string repairTypeCode, int kind)
        {
            if (string.IsNullOrWhiteSpace(repairTypeCode))
                return;

            var trimmedCode = repairTypeCode.Trim();
            var repairType = await beasContext.RepairTypes
                .AsNoTracking()
                .Where(x => x.Code.Trim() == trimmedCode)
                .Select(x => new RepairTypeApplicability
                {
                    ForSales = x.ForSales,
                    ForPurchase = x.ForPurchase,
                    ForInternal = x.ForInternal
                })
                .FirstOrDefaultAsync();

            if (repairType == null)
                throw FieldValidationException.ReferenceNotFound("RepairType", "REPAIR_TYPE", trimmedCode);

            // A kind outside the three known values selects null, which the check below rejects.
            var applicabilityFlag = kind switch
            {
                (int)ComplaintKind.Sales => repairType.ForSales,
                (int)ComplaintKind.Purchase => repairType.ForPurchase,
                (int)ComplaintKind.Internal => repairType.ForInternal,
                _ => null
            };

            // Only 1 counts as applicable; null, 0 or any other number fails.
            if (applicabilityFlag != 1)
                throw new InvalidOperationException($"Repair Type '{trimmedCode}' is not applicable to a {DescribeKind(kind)} complaint.");
        }

        /// <summary>
        /// Undefined values give "kind-less"; defined ones give the enum member's name, e.g.
        /// "Sales".
        /// </summary>
        private static string DescribeKind(int kind)
        {
            if (!Enum.IsDefined(typeof(ComplaintKind), kind))
                return "kind-less";

            return ((ComplaintKind)kind).ToString();
        }

        /// <summary>
        /// Only the fields listed here reach the database on update. A new writable column must be
        /// added here, or updates will silently keep its old value.
        /// </summary>
        private static void CopyWritableFields(ComplaintDB source, ComplaintDB target)
        {
            target.Status = source.Status;
            target.StatusInfo = source.StatusInfo;
            target.BaseDocEntry = source.BaseDocEntry;
            target.BaseLineNumber = source.BaseLineNumber;
            target.BaseObjectType = source.BaseObjectType;
            target.BaseDocumentNumber = source.BaseDocumentNumber;
            target.BaseWorkOrderId = source.BaseWorkOrderId;
            target.BaseWorkOrderPositionId = source.BaseWorkOrderPositionId;
            target.BusinessPartnerCode = source.BusinessPartnerCode;
            target.BusinessPartnerName = source.BusinessPartnerName;
            target.ItemCode = source.ItemCode;
            target.ItemName = source.ItemName;
            target.ItemVersion = source.ItemVersion;
            target.BatchNumber = source.BatchNumber;
            target.CreateDate = source.CreateDate;
            target.CreateInfo = source.CreateInfo;
            target.FinishDate = source.FinishDate;
            target.ProjectCode = source.ProjectCode;
            target.MaintenanceNumber = source.MaintenanceNumber;
            target.BranchId = source.BranchId;
            target.BranchName = source.BranchName;
            target.ComplaintNumber = source.ComplaintNumber;
            target.ComplaintDate = source.ComplaintDate;
            target.ComplaintQuantity = source.ComplaintQuantity;
            target.ComplaintUnit = source.ComplaintUnit;
            target.OrderQuantity = source.OrderQuantity;
            target.DeclineQuantity = source.DeclineQuantity;
            target.ReuseQuantity = source.ReuseQuantity;
            target.FixQuantity = source.FixQuantity;
            target.ComplaintInfo = source.ComplaintInfo;
            target.Remarks1 = source.Remarks1;
            target.Remarks2 = source.Remarks2;
            target.Warranty = source.Warranty;
            target.TotalCosts = source.TotalCosts;
            target.RepairTypeCode = source.RepairTypeCode;
            target.Udf1 = source.Udf1;
            target.Udf2 = source.Udf2;
            target.Udf3 = source.Udf3;
            target.Udf4 = source.Udf4;
            target.Udf5 = source.Udf5;
            target.Udf6 = source.Udf6;
            target.Udf7 = source.Udf7;
            target.Udf8 = source.Udf8;
            target.Udf9 = source.Udf9;
            target.Udf10 = source.Udf10;
            target.Udf11 = source.Udf11;
            target.Udf12 = source.Udf12;
            target.Udf13 = source.Udf13;
            target.Udf14 = source.Udf14;
            target.Udf15 = source.Udf15;
        }

        /// <summary>
        /// Holds only the three flags, so the repair type query reads just those columns.
        /// </summary>
        private sealed class RepairTypeApplicability
        {
            public int? ForSales { get; init; }
            public int? ForPurchase { get; init; }
            public int? ForInternal { get; init; }
        }
    }
}
