/*
 * Builds the exceptions raised when inspection plan assignments fail a check, and defines the
 * shape in which the frontend reads an assignment. Validation refusals pair a message key under
 * "QC_REFERENCES." with an English fallback text. Business rule refusals carry a code and a key
 * under "SYSTEM.MESSAGES.ERRORS.". Each factory returns a new exception, which the caller must
 * throw. QcReferenceDto places the assignment's own fields, the Plan* fields of its inspection
 * plan and the audit fields side by side.
 */
using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Models.QcReference;

/// <summary>
/// Validation refusals of the inspection plan assignments. They carry stable keys beneath QC_REFERENCES.
/// </summary>
internal static class QcReferenceRefusals
{
    /// <summary>
    /// Refusal prepends this prefix to the key, so "VALID_TO_BEFORE_VALID_FROM" becomes
    /// "QC_REFERENCES.VALID_TO_BEFORE_VALID_FROM".
    /// </summary>
    private const string Prefix = "QC_REFERENCES.";
    private const string BusinessRulePrefix = "SYSTEM.MESSAGES.ERRORS.";

    public static LocalizedValidationException QuantityToBelowQuantityFrom() =>
        Refusal("QUANTITY_TO_BELOW_QUANTITY_FROM", "The to-quantity cannot be lower than the from-quantity.");

    public static LocalizedValidationException ValidToBeforeValidFrom() =>
        Refusal("VALID_TO_BEFORE_VALID_FROM", "The valid-to date cannot be earlier than the valid-from date.");

    /// <summary>
    /// The code and the message key differ only by BusinessRulePrefix. A change to one of them
    /// needs the same change to the other.
    /// </summary>
    public static BusinessRuleException ManualOrderDisabled() =>
        new BusinessRuleException(
            "QC_REFERENCE_MANUAL_ORDER_DISABLED",
            BusinessRulePrefix + "QC_REFERENCE_MANUAL_ORDER_DISABLED",
            "The inspection plan assignments of an item can only be reordered by hand when extended rules are switched on.");

    /// <summary>
    /// The item code appears both in the English text and in both parameter dictionaries. For
    /// "A100", the message names item 'A100' and Params["itemCode"] is "A100".
    /// </summary>
    public static BusinessRuleException OrderOutdated(string itemCode) =>
        new BusinessRuleException(
            "QC_REFERENCE_ORDER_OUTDATED",
            BusinessRulePrefix + "QC_REFERENCE_ORDER_OUTDATED",
            "The inspection plan assignments of item '" + itemCode +
            "' have changed since the list was loaded. Reload the list and try again.")
        {
            Params = new Dictionary<string, object> { ["itemCode"] = itemCode },
            MessageParams = new Dictionary<string, object> { ["itemCode"] = itemCode }
        };

    /// <summary>
    /// This is the single place where validation keys get their prefix, so callers pass only the
    /// bare key.
    /// </summary>
    private static LocalizedValidationException Refusal(string key, string english)
        => new LocalizedValidationException(Prefix + key, english);
}

/// <summary>
/// As a positional record, two ranks are equal when Number, Points and SortId are all equal.
/// </summary>
internal sealed record QcReferenceRank(int Number, int Points, int SortId);

/// <summary>
/// An inspection plan assignment as the frontend reads it, together with the data of its inspection plan.
/// </summary>
public class QcReferenceDto
{
    public int Number { get; set; }

    /// <summary>
    /// Required and StringLength(50) apply during data annotation validation. The required modifier
    /// separately forces the value in object initializers.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Required]
    [global::System.ComponentModel.DataAnnotations.StringLength(50)]
    public required string ItemCode { get; set; }

    public int? SortId { get; set; }

    public string? InspectionPlanId { get; set; }
    public string? Info { get; set; }
    public string? QcInfo { get; set; }
    public string? RuleId { get; set; }
    public string? CardCode { get; set; }
    public string? CardName { get; set; }
    public string? WhsCode { get; set; }
    public string? Version { get; set; }
    public decimal? QuantityFrom { get; set; }
    public decimal? QuantityTo { get; set; }
    public string? InventoryUoM { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public string? Bitmap { get; set; }
    public int? ColorId { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }

    /// <summary>
    /// The Plan* values describe the assigned inspection plan rather than the assignment. They stay
    /// false or null unless whoever fills the DTO sets them.
    /// </summary>
    public bool PlanExists { get; set; }
    public bool PlanReleased { get; set; }
    public DateTime? PlanValidFrom { get; set; }
    public DateTime? PlanValidTo { get; set; }
    public string? PlanInfo { get; set; }
    public string? PlanBitmap { get; set; }
    public int? PlanColorId { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }

    /// <summary>
    /// Type starts as an empty string, so a new DTO never has a null Type.
    /// </summary>
    public string Type { get; set; } = "";
}
