/*
 * Holds a complaint header as plain properties and checks it in Validate. Validate gathers every
 * rule breach into one list and throws a single ValidationException whose message joins the
 * breaches with spaces. It checks Kind against the ComplaintKind enum and rejects a negative
 * Status or a blank ItemCode. It also applies the same text limits as the StringLength attributes
 * on ComplaintDB, refuses negative quantities and costs, and keeps FinishDate from preceding
 * CreateDate. AddLengthError and AddNegativeError cover the two repeated rule kinds and both skip
 * null input. Unlike ComplaintDB and ComplaintDto, this class has no audit stamps or line
 * collections.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Complaint;

/// <summary>
/// Domain shape of a complaint, with its invariant check in <see cref="Validate"/>.
/// </summary>
internal class ComplaintDomain
{
    public int Id { get; set; }
    public string? DocumentNumber { get; set; }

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
    public decimal? ComplaintQuantity { get; set; }
    public string? ComplaintUnit { get; set; }
    public decimal? OrderQuantity { get; set; }
    public decimal? DeclineQuantity { get; set; }
    public decimal? ReuseQuantity { get; set; }
    public decimal? FixQuantity { get; set; }
    public string? ComplaintInfo { get; set; }
    public string? Remarks1 { get; set; }
    public string? Remarks2 { get; set; }
    /// <summary>
    /// A bool here, while ComplaintDB stores Warranty as a nullable int.
    /// </summary>
    public bool Warranty { get; set; }
    public decimal? TotalCosts { get; set; }

    /// <summary>
    /// Repair-type code. Exposed as <c>RepairType</c> on the wire DTO.
    /// </summary>
    public string? RepairTypeCode { get; set; }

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

    /// <summary>
    /// Defensive domain invariant check. Throws <see cref="ValidationException"/>
    /// with every violation joined when one or more fire.
    /// </summary>
    public void Validate()
    {
        // Errors are collected rather than thrown one at a time, so a caller sees every breach at
        // once; with Status -1 and a 25-character DocumentNumber the message reads "Status must
        // not be negative. DocumentNumber must not exceed 20 characters."
        List<string> errors = [];

        // Passes only when Kind equals a value defined on ComplaintKind; the message names 1, 2
        // and 3 as those values.
        if (!Enum.IsDefined(typeof(ComplaintKind), Kind))
            errors.Add("Kind must be 1 (Sales), 2 (Purchase) or 3 (Internal).");
        if (Status < 0)
            errors.Add("Status must not be negative.");
        // Null, empty and whitespace-only codes all fail here; a present ItemCode longer than 50
        // characters fails later, in the length checks.
        if (string.IsNullOrWhiteSpace(ItemCode))
            errors.Add("ItemCode is required.");

        // Each limit matches the StringLength of the same column on ComplaintDB; a 21-character
        // DocumentNumber adds "DocumentNumber must not exceed 20 characters.", while a null value
        // adds nothing.
        AddLengthError(errors, DocumentNumber, 20, nameof(DocumentNumber));
        AddLengthError(errors, StatusInfo, 100, nameof(StatusInfo));
        AddLengthError(errors, BaseObjectType, 20, nameof(BaseObjectType));
        AddLengthError(errors, BusinessPartnerCode, 20, nameof(BusinessPartnerCode));
        AddLengthError(errors, BusinessPartnerName, 100, nameof(BusinessPartnerName));
        AddLengthError(errors, ItemCode, 50, nameof(ItemCode));
        AddLengthError(errors, ItemName, 200, nameof(ItemName));
        AddLengthError(errors, ItemVersion, 20, nameof(ItemVersion));
        AddLengthError(errors, BatchNumber, 40, nameof(BatchNumber));
        AddLengthError(errors, CreateInfo, 100, nameof(CreateInfo));
        AddLengthError(errors, CreateUser, 25, nameof(CreateUser));
        AddLengthError(errors, ProjectCode, 20, nameof(ProjectCode));
        AddLengthError(errors, BranchName, 100, nameof(BranchName));
        AddLengthError(errors, ComplaintNumber, 20, nameof(ComplaintNumber));
        AddLengthError(errors, ComplaintUnit, 20, nameof(ComplaintUnit));
        AddLengthError(errors, RepairTypeCode, 20, nameof(RepairTypeCode));

        // Null and zero both pass; only a value below 0m, such as -0.5, adds an error for that
        // field.
        AddNegativeError(errors, ComplaintQuantity, nameof(ComplaintQuantity));
        AddNegativeError(errors, OrderQuantity, nameof(OrderQuantity));
        AddNegativeError(errors, DeclineQuantity, nameof(DeclineQuantity));
        AddNegativeError(errors, ReuseQuantity, nameof(ReuseQuantity));
        AddNegativeError(errors, FixQuantity, nameof(FixQuantity));
        AddNegativeError(errors, TotalCosts, nameof(TotalCosts));

        // Checked only when both dates are set, and equal dates are allowed; a FinishDate one day
        // before CreateDate adds an error.
        if (FinishDate.HasValue && CreateDate.HasValue && FinishDate.Value < CreateDate.Value)
            errors.Add("FinishDate must not be earlier than CreateDate.");

        // With an empty list nothing is thrown, so a valid object leaves Validate without any
        // effect.
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }

    /// <summary>
    /// Counts length in UTF-16 code units, as String.Length does, so one character outside the
    /// basic multilingual plane uses two of maxLength.
    /// </summary>
    private static void AddLengthError(List<string> errors, string? value, int maxLength, string fieldName)
    {
        if (value is not null && value.Length > maxLength)
            errors.Add($"{fieldName} must not exceed {maxLength} characters.");
    }

    /// <summary>
    /// Null means no value was given and is never reported; only a present value below zero is.
    /// </summary>
    private static void AddNegativeError(List<string> errors, decimal? value, string fieldName)
    {
        if (value.HasValue && value.Value < 0m)
            errors.Add($"{fieldName} must not be negative.");
    }
}
