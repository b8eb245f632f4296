/*
 * Carries a complaint to and from callers as a public class. It matches ComplaintDomain field for
 * field, except that the repair-type code is named RepairType and the audit stamps and child line
 * collections are added. The four line collections hold DTO forms of the type, origin, personnel
 * and attachment lines and start empty, so a new instance never exposes null for them. Only the
 * five quantity properties carry data-annotation checks; string lengths, Kind, Status and ItemCode
 * are not annotated here, and ComplaintDomain.Validate holds those rules.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Complaint.ComplaintAttachment;
using BeasBusiness.Models.Complaint.ComplaintOriginLine;
using BeasBusiness.Models.Complaint.ComplaintPersonnelLine;
using BeasBusiness.Models.Complaint.ComplaintTypeLine;

namespace BeasBusiness.Models.Complaint;

/// <summary>
/// Wire shape of a complaint. The partner code/name pair is surfaced as
/// <see cref="BusinessPartnerCode"/> and <see cref="BusinessPartnerName"/>.
/// </summary>
public class ComplaintDto
{
    public int Id { get; set; }
    public string? DocumentNumber { get; set; }
    /// <summary>
    /// Status and Kind are plain ints here, although the matching ComplaintDB columns are nullable.
    /// </summary>
    public int Status { get; set; }
    public string? StatusInfo { get; set; }
    public int Kind { get; set; }

    // ---- Base reference ------------------------------------------------
    public int? BaseDocEntry { get; set; }
    public int? BaseLineNumber { get; set; }
    public string? BaseObjectType { get; set; }
    public int? BaseDocumentNumber { get; set; }
    public int? BaseWorkOrderId { get; set; }
    public int? BaseWorkOrderPositionId { get; set; }

    // ---- Business partner ----------------------------------------------
    public string? BusinessPartnerCode { get; set; }
    public string? BusinessPartnerName { get; set; }

    // ---- Item / version / batch ----------------------------------------
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? ItemVersion { get; set; }
    public string? BatchNumber { get; set; }

    // ---- Dates and info ------------------------------------------------
    public DateTime? CreateDate { get; set; }
    public string? CreateInfo { get; set; }
    public string? CreateUser { get; set; }
    public DateTime? FinishDate { get; set; }

    // ---- Project / Branch ----------------------------------------------
    public string? ProjectCode { get; set; }
    public int? MaintenanceNumber { get; set; }
    public int? BranchId { get; set; }
    public string? BranchName { get; set; }

    // ---- Complaint information -----------------------------------------
    public string? ComplaintNumber { get; set; }
    public DateTime? ComplaintDate { get; set; }
    /// <summary>
    /// Range(0, double.MaxValue) accepts zero and any positive amount and flags negatives, the same
    /// bound ComplaintDomain.Validate enforces; RangeAttribute treats a null value as valid.
    /// </summary>
    [Range(0d, double.MaxValue)]
    public decimal? ComplaintQuantity { get; set; }
    public string? ComplaintUnit { get; set; }
    [Range(0d, double.MaxValue)]
    public decimal? OrderQuantity { get; set; }
    [Range(0d, double.MaxValue)]
    public decimal? DeclineQuantity { get; set; }
    [Range(0d, double.MaxValue)]
    public decimal? ReuseQuantity { get; set; }
    [Range(0d, double.MaxValue)]
    public decimal? FixQuantity { get; set; }
    public string? ComplaintInfo { get; set; }
    public string? Remarks1 { get; set; }
    public string? Remarks2 { get; set; }
    /// <summary>
    /// A bool here, matching ComplaintDomain, while the ComplaintDB column is a nullable int.
    /// </summary>
    public bool Warranty { get; set; }
    /// <summary>
    /// Has no Range attribute, unlike the quantities above, though ComplaintDomain.Validate still
    /// rejects a negative value.
    /// </summary>
    public decimal? TotalCosts { get; set; }

    /// <summary>Repair-type code.</summary>
    public string? RepairType { get; set; }

    // ---- User-defined fields (UDF1..UDF15) -----------------------------
    public string? Udf1 { get; set; }
    public string? Udf2 { get; set; }
    public string? Udf3 { get; set; }
    public string? Udf4 { get; set; }
    public string? Udf5 { get; set; }
    public string? Udf6 { get; set; }
    public string? Udf7 { get; set; }
    public string? Udf8 { get; set; }
    public string? Udf9 { get; set; }
    public string? Udf10 { get; set; }
    public string? Udf11 { get; set; }
    public string? Udf12 { get; set; }
    public string? Udf13 { get; set; }
    public string? Udf14 { get; set; }
    public string? Udf15 { get; set; }

    // ---- Audit stamps --------------------------------------------------
    public DateTime? CreatedTimestamp { get; set; }
    /// <summary>
    /// The audit stamps exist on this DTO and on ComplaintDB but not on ComplaintDomain, so
    /// Validate places no rule on them.
    /// </summary>
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }

    /// <summary>
    /// Declared as IEnumerable and initialized empty, so readers can enumerate without a null
    /// check; changing lines means assigning a whole new sequence, since IEnumerable offers no Add.
    /// </summary>
    public IEnumerable<ComplaintTypeLineDto> TypeLines { get; set; } = [];
    public IEnumerable<ComplaintOriginLineDto> OriginLines { get; set; } = [];
    public IEnumerable<ComplaintPersonnelLineDto> PersonnelLines { get; set; } = [];
    public IEnumerable<ComplaintAttachmentDto> Attachments { get; set; } = [];
}
