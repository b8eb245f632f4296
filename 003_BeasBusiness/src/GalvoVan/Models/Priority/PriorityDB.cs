/*
 * Maps priority master records to the BEAS_FTPRIOR table and validates priority input before it is
 * written. PriorityDB is the stored row, and its PriorityIdMaxLength constant drives both the
 * column's StringLength and the domain length check, so the two limits move together.
 * PriorityDomain is checked through ValidateForCreate or ValidateForUpdate. Key errors are
 * collected and thrown first, and the percentage checks run only after the key passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Validation;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Priority;

[PermissionResource("priorities", Category = "Production", Module = "Master Data", ReadOnly = true)]
[Table("BEAS_FTPRIOR")]
[PrimaryKey(nameof(PriorityId))]
[Auditable("Priority", Category = "Production")]
internal class PriorityDB
{
    /// <summary>
    /// This is the only definition of the key length, used by the StringLength on PriorityId and by
    /// PriorityDomain.Validate.
    /// </summary>
    internal const int PriorityIdMaxLength = 20;

    [Key]
    [Column("PRIOR_ID")]
    [StringLength(PriorityIdMaxLength)]
    [BeasIdentifier]
    public required string PriorityId { get; set; }
    [Column("UserText")]
    [StringLength(100)]
    public string? Description { get; set; }
    [Column("AUSLASTPZ")]
    [Range(0, double.MaxValue)]
    public decimal CapacityUtilizationPercent { get; set; }
    [Column("UEBERGANGSZEITPZ")]
    [Range(0, double.MaxValue)]
    public decimal TransitionTimePercent { get; set; }
    [Column("POOLFAKTOR")]
    public int? PoolFactor { get; set; }
    /// <summary>
    /// The column holds this as a one-character string, while PriorityDomain carries the same value
    /// as a bool.
    /// </summary>
    [Column("SOFORTAUFTRAG")]
    [StringLength(1)]
    public string? ImmediateOrder { get; set; }
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// Create passes no stored row. Update passes the stored row, so a negative percentage that has not
/// changed is tolerated.
/// </summary>
internal class PriorityDomain
{
    public required string PriorityId { get; set; }
    public string? Description { get; set; }
    public decimal CapacityUtilizationPercent { get; set; }
    public decimal TransitionTimePercent { get; set; }
    public int? PoolFactor { get; set; }
    public bool ImmediateOrder { get; set; }

    public void ValidateForCreate() => Validate(true, null);

    public void ValidateForUpdate(PriorityDB stored) => Validate(false, stored);

    /// <summary>
    /// All key messages are joined with spaces into one DataAnnotations ValidationException. For
    /// example, a 21-character key gives only the length message on update, while on create
    /// BeasIdentifier.IsValid can add another. The character rule runs only on create.
    /// </summary>
    private void Validate(bool checkKeyCharacters, PriorityDB? stored)
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(PriorityId))
            errors.Add("Priority is required.");
        if (PriorityId != null && PriorityId.Length > PriorityDB.PriorityIdMaxLength)
            errors.Add($"Priority must not exceed {PriorityDB.PriorityIdMaxLength} characters.");
        if (checkKeyCharacters && !BeasIdentifier.IsValid(PriorityId))
            errors.Add(BeasIdentifier.ErrorMessageFor("Priority") + ".");

        if (errors.Count > 0)
            throw new global::System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", errors));

        ValidatePercentages(stored);
    }

    private void ValidatePercentages(PriorityDB? stored)
    {
        var errors = new List<FieldError>();
        AddIfNegative(errors, nameof(CapacityUtilizationPercent), CapacityUtilizationPercent, stored?.CapacityUtilizationPercent);
        AddIfNegative(errors, nameof(TransitionTimePercent), TransitionTimePercent, stored?.TransitionTimePercent);

        if (errors.Count > 0)
            throw new FieldValidationException(errors);
    }

    private static void AddIfNegative(List<FieldError> errors, string field, decimal value, decimal? storedValue)
    {
        // A negative value fails only when it differs from the stored one. On create storedValue
        // is null, so any negative fails. On update, stored -5 with new -5 passes, while new -3
        // gets a Range error with Min 0.
        if (value < 0 && value != storedValue)
            errors.Add(new FieldError(field, FieldRule.Range) { Min = 0 });
    }
}
