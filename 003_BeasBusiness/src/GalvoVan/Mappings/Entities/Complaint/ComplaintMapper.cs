/*
 * Converts complaint records between three shapes: the database entity, the DTO read from queries,
 * and the domain object used for writing back. Reading goes through the FromDbToDto expression,
 * which the query provider runs as part of the SELECT. FromDtoToDomain then turns that result into
 * a domain object in memory, and FromDomainToDb turns a domain object back into an entity for
 * saving. Only two kinds of field change form on the way: Status and Kind fall back to 0 when the
 * column is null, and the integer Warranty column becomes a bool and back. The RepairTypeCode
 * column appears on the DTO as RepairType.
 */
using BeasBusiness.Models.Complaint;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace BeasBusiness.Mappings.Entities.Complaint
{
    /// <summary>
    /// Holds no state, and all three members are pure conversions; being internal, the class is
    /// reachable only from within this assembly. A value that makes the full round trip from entity
    /// to DTO to domain to entity can change on the way. For example, a Status of null comes back
    /// as 0, and a Warranty stored as 2 reads as false and is written back as 0.
    /// </summary>
    internal static class ComplaintMapper
    {
        /// <summary>
        /// Kept as an expression tree so Entity Framework can translate it into the SELECT; only
        /// members the provider can translate belong here, as a method call or local function would
        /// fail or force client evaluation.
        /// </summary>
        public static readonly Expression<Func<ComplaintDB, ComplaintDto>> FromDbToDto =
        cms => new ComplaintDto
        {
            // ID
            Id = cms.Id,
            DocumentNumber = cms.DocumentNumber,

            // Status- & Basisdaten
            Status = cms.Status ?? 0,
            StatusInfo = cms.StatusInfo,
            Kind = cms.Kind ?? 0,
            BaseDocEntry = cms.BaseDocEntry,
            BaseLineNumber = cms.BaseLineNumber,
            BaseObjectType = cms.BaseObjectType,
            BaseDocumentNumber = cms.BaseDocumentNumber,
            BaseWorkOrderId = cms.BaseWorkOrderId,
            BaseWorkOrderPositionId = cms.BaseWorkOrderPositionId,

            // Objektdaten
            BusinessPartnerCode = cms.BusinessPartnerCode,
            BusinessPartnerName = cms.BusinessPartnerName,
            ItemCode = cms.ItemCode,
            ItemName = cms.ItemName,
            ItemVersion = cms.ItemVersion,
            BatchNumber = cms.BatchNumber,
            CreateDate = cms.CreateDate,
            CreateInfo = cms.CreateInfo,
            CreateUser = cms.CreateUser,
            FinishDate = cms.FinishDate,
            ProjectCode = cms.ProjectCode,
            MaintenanceNumber = cms.MaintenanceNumber,
            BranchId = cms.BranchId,
            BranchName = cms.BranchName,

            // Kenndaten
            ComplaintNumber = cms.ComplaintNumber,
            ComplaintDate = cms.ComplaintDate,
            ComplaintQuantity = cms.ComplaintQuantity,
            ComplaintUnit = cms.ComplaintUnit,
            OrderQuantity = cms.OrderQuantity,
            DeclineQuantity = cms.DeclineQuantity,
            ReuseQuantity = cms.ReuseQuantity,
            FixQuantity = cms.FixQuantity,
            ComplaintInfo = cms.ComplaintInfo,
            Remarks1 = cms.Remarks1,
            Remarks2 = cms.Remarks2,
            Warranty = cms.Warranty == 1,
            TotalCosts = cms.TotalCosts,
            RepairType = cms.RepairTypeCode,
            Udf1 = cms.Udf1, Udf2 = cms.Udf2, Udf3 = cms.Udf3, Udf4 = cms.Udf4, Udf5 = cms.Udf5,
            Udf6 = cms.Udf6, Udf7 = cms.Udf7, Udf8 = cms.Udf8, Udf9 = cms.Udf9, Udf10 = cms.Udf10,
            Udf11 = cms.Udf11, Udf12 = cms.Udf12, Udf13 = cms.Udf13, Udf14 = cms.Udf14, Udf15 = cms.Udf15,
            CreatedTimestamp = cms.CreatedTimestamp,
            CreatedUser = cms.CreatedUser,
            ModifiedTimestamp = cms.ModifiedTimestamp,
            ModifiedUser = cms.ModifiedUser,
        };
        /// <summary>
        /// Copies the DTO field by field into a new domain object, in memory and with no checks, so
        /// a null dto throws NullReferenceException on the first member read. RepairType goes back
        /// under the name RepairTypeCode. The DTO's CreatedTimestamp, CreatedUser,
        /// ModifiedTimestamp and ModifiedUser are not set on the domain object, so audit values
        /// read from the database do not reach it through this method. Status and Kind arrive
        /// already replaced by 0 when the column was null, so a domain object built from a query
        /// never holds that null.
        /// </summary>
        public static ComplaintDomain FromDtoToDomain(ComplaintDto dto) => new ComplaintDomain
        {
            Id = dto.Id,
            DocumentNumber = dto.DocumentNumber,
            Status = dto.Status,
            StatusInfo = dto.StatusInfo,
            Kind = dto.Kind,
            BaseDocEntry = dto.BaseDocEntry,
            BaseLineNumber = dto.BaseLineNumber,
            BaseObjectType = dto.BaseObjectType,
            BaseDocumentNumber = dto.BaseDocumentNumber,
            BaseWorkOrderId = dto.BaseWorkOrderId,
            BaseWorkOrderPositionId = dto.BaseWorkOrderPositionId,
            BusinessPartnerCode = dto.BusinessPartnerCode,
            BusinessPartnerName = dto.BusinessPartnerName,
            ItemCode = dto.ItemCode,
            ItemName = dto.ItemName,
            ItemVersion = dto.ItemVersion,
            BatchNumber = dto.BatchNumber,
            CreateDate = dto.CreateDate,
            CreateInfo = dto.CreateInfo,
            CreateUser = dto.CreateUser,
            FinishDate = dto.FinishDate,
            ProjectCode = dto.ProjectCode,
            MaintenanceNumber = dto.MaintenanceNumber,
            BranchId = dto.BranchId,
            BranchName = dto.BranchName,
            ComplaintNumber = dto.ComplaintNumber,
            ComplaintDate = dto.ComplaintDate,
            ComplaintQuantity = dto.ComplaintQuantity,
            ComplaintUnit = dto.ComplaintUnit,
            OrderQuantity = dto.OrderQuantity,
            DeclineQuantity = dto.DeclineQuantity,
            ReuseQuantity = dto.ReuseQuantity,
            FixQuantity = dto.FixQuantity,
            ComplaintInfo = dto.ComplaintInfo,
            Remarks1 = dto.Remarks1,
            Remarks2 = dto.Remarks2,
            Warranty = dto.Warranty,
            TotalCosts = dto.TotalCosts,
            RepairTypeCode = dto.RepairType,
            Udf1 = dto.Udf1,
            Udf2 = dto.Udf2,
            Udf3 = dto.Udf3,
            Udf4 = dto.Udf4,
            Udf5 = dto.Udf5,
            Udf6 = dto.Udf6,
            Udf7 = dto.Udf7,
            Udf8 = dto.Udf8,
            Udf9 = dto.Udf9,
            Udf10 = dto.Udf10,
            Udf11 = dto.Udf11,
            Udf12 = dto.Udf12,
            Udf13 = dto.Udf13,
            Udf14 = dto.Udf14,
            Udf15 = dto.Udf15
        };
        /// <summary>
        /// Creates a new entity instead of changing an existing one, so any column not listed here
        /// is not assigned; this includes the four created and modified audit fields. Warranty is
        /// written as 1 for true and 0 for false, the only two values this method produces, while
        /// FromDbToDto reads any stored value other than 1 as false. Id is copied from the domain
        /// object as it is, and a null domain throws NullReferenceException.
        /// </summary>
        public static ComplaintDB FromDomainToDb(ComplaintDomain domain) => new ComplaintDB
        {
            Id = domain.Id,
            DocumentNumber = domain.DocumentNumber,
            Status = domain.Status,
            StatusInfo = domain.StatusInfo,
            Kind = domain.Kind,
            BaseDocEntry = domain.BaseDocEntry,
            BaseLineNumber = domain.BaseLineNumber,
            BaseObjectType = domain.BaseObjectType,
            BaseDocumentNumber = domain.BaseDocumentNumber,
            BaseWorkOrderId = domain.BaseWorkOrderId,
            BaseWorkOrderPositionId = domain.BaseWorkOrderPositionId,
            BusinessPartnerCode = domain.BusinessPartnerCode,
            BusinessPartnerName = domain.BusinessPartnerName,
            ItemCode = domain.ItemCode,
            ItemName = domain.ItemName,
            ItemVersion = domain.ItemVersion,
            BatchNumber = domain.BatchNumber,
            CreateDate = domain.CreateDate,
            CreateInfo = domain.CreateInfo,
            CreateUser = domain.CreateUser,
            FinishDate = domain.FinishDate,
            ProjectCode = domain.ProjectCode,
            MaintenanceNumber = domain.MaintenanceNumber,
            BranchId = domain.BranchId,
            BranchName = domain.BranchName,
            ComplaintNumber = domain.ComplaintNumber,
            ComplaintDate = domain.ComplaintDate,
            ComplaintQuantity = domain.ComplaintQuantity,
            ComplaintUnit = domain.ComplaintUnit,
            OrderQuantity = domain.OrderQuantity,
            DeclineQuantity = domain.DeclineQuantity,
            ReuseQuantity = domain.ReuseQuantity,
            FixQuantity = domain.FixQuantity,
            ComplaintInfo = domain.ComplaintInfo,
            Remarks1 = domain.Remarks1,
            Remarks2 = domain.Remarks2,
            Warranty = domain.Warranty ? 1 : 0,
            TotalCosts = domain.TotalCosts,
            RepairTypeCode = domain.RepairTypeCode,
            Udf1 = domain.Udf1,
            Udf2 = domain.Udf2,
            Udf3 = domain.Udf3,
            Udf4 = domain.Udf4,
            Udf5 = domain.Udf5,
            Udf6 = domain.Udf6,
            Udf7 = domain.Udf7,
            Udf8 = domain.Udf8,
            Udf9 = domain.Udf9,
            Udf10 = domain.Udf10,
            Udf11 = domain.Udf11,
            Udf12 = domain.Udf12,
            Udf13 = domain.Udf13,
            Udf14 = domain.Udf14,
            Udf15 = domain.Udf15
        };
    }
}
