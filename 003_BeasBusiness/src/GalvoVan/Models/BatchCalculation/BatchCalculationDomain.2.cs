/*
 * Holds the batch-calculation criteria as business values and checks them before they are stored.
 * Yes/no options are plain bools rather than the strings or nullable ints of the database entity.
 * The domain class has no Id, no ForItemCalculation and no audit fields. BatchCalculationDto
 * carries all of these, so it is the shape that identifies a saved row to clients. Validate
 * gathers every length problem it finds and reports them together in one exception.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BatchCalculation;

/// <summary>
/// Holds no key, so a caller has to track separately which stored row an instance belongs to.
/// </summary>
internal class BatchCalculationDomain
{
    public string? ShortDescription { get; set; }

    public string? Type { get; set; }

    public string? Remark { get; set; }

    public string? ItemCodeFrom { get; set; }

    public string? ItemCodeTo { get; set; }

    public string? FilterItemUser { get; set; }

    public string? FilterString { get; set; }

    public int? FilterIncomingGoods { get; set; }

    public string? ItemGroup { get; set; }

    public string? Group { get; set; }

    public string? ItemProperty { get; set; }

    public string? Variant { get; set; }

    /// <summary>
    /// A bool here, but a one-character string in the database entity.
    /// </summary>
    public bool EnterCalculationPrice { get; set; }

    public string? PriceListName { get; set; }

    public string? PriceListNumber { get; set; }

    public string? Reference { get; set; }

    public string? CalculationPriceReference { get; set; }

    public string? SchemaId { get; set; }

    public string? MaterialValuation { get; set; }

    public string? MaterialValuation2 { get; set; }

    public bool ManufacturedPart { get; set; }

    public bool PurchasedEnterCalculationPrice { get; set; }

    public string? PurchasedPriceListName { get; set; }

    public string? PurchasedPriceListNumber { get; set; }

    public string? PurchasedReference { get; set; }

    public string? PurchasedCalculationPriceReference { get; set; }

    public string? PurchasedSchemaId { get; set; }

    public string? PurchasedMaterialValuation { get; set; }

    public string? PurchasedMaterialValuation2 { get; set; }

    public bool PurchasedPart { get; set; }

    /// <summary>
    /// The database entity stores this and the following flags through SaveFull as int?, so null
    /// there cannot round-trip through this bool.
    /// </summary>
    public bool OneLevel { get; set; }

    public bool OneLevelLinked { get; set; }

    public bool IncludeLockedItems { get; set; }

    public bool AutomaticCalculation { get; set; }

    public bool InOneTask { get; set; }

    public bool CalculatePerWarehouse { get; set; }

    public bool SpecialPrice { get; set; }

    public bool BlanketAgreementPrice { get; set; }

    public bool SaveFull { get; set; }

    public string? WarehouseCodes { get; set; }

    public int? Vri { get; set; }

    public int? ErrorFlag { get; set; }

    public string? StatusInfo { get; set; }

    public string? VersionId { get; set; }

    /// <summary>
    /// Returns normally when all checks pass and throws ValidationException otherwise. The limits
    /// match the StringLength caps on BatchCalculationDB, so a value that passes fits its column.
    /// Properties not checked here, such as PriceListName or FilterString, are not length-checked
    /// before saving.
    /// </summary>
    public void Validate()
    {
        // Errors are collected rather than thrown one at a time, so the caller sees every problem
        // in a single exception.
        List<string> errors = [];
        // Null, empty and whitespace-only descriptions all count as missing. The length check uses
        // the trimmed text, so 190 characters plus 15 surrounding spaces passes, even though the
        // untrimmed 205 characters exceed the column's 200.
        if (string.IsNullOrWhiteSpace(ShortDescription))
            errors.Add("Short description is required.");
        else if (ShortDescription.Trim().Length > 200)
            errors.Add("Short description must not exceed 200 characters.");
        // With a null Type, Type?.Length is null, and null > 1 is false, so null values pass this
        // check and every other ?. check below.
        if (Type?.Length > 1)
            errors.Add("Type must be a single character.");
        if (Remark?.Length > 100)
            errors.Add("Remark must not exceed 100 characters.");
        // Either item code alone triggers the check, and both together still add only one message.
        if (ItemCodeFrom?.Length > 50 || ItemCodeTo?.Length > 50)
            errors.Add("Item codes must not exceed 50 characters.");
        if (SchemaId?.Length > 20 || PurchasedSchemaId?.Length > 20)
            errors.Add("Schema id must not exceed 20 characters.");
        if (PriceListNumber?.Length > 6 || PurchasedPriceListNumber?.Length > 6)
            errors.Add("Price list number must not exceed 6 characters.");
        if (Variant?.Length > 1)
            errors.Add("Variant must be a single character.");
        if (WarehouseCodes?.Length > 1024)
            errors.Add("Warehouse codes must not exceed 1024 characters.");
        // Messages are joined with single spaces. For example, Type "AB" and Variant "XY" produce
        // "Type must be a single character. Variant must be a single character."
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}

/// <summary>
/// Public transfer shape carrying Id, ForItemCalculation and the audit fields that
/// BatchCalculationDomain lacks. Flags that are int? or one-character strings on the entity appear
/// here as bool.
/// </summary>
public class BatchCalculationDto
{
    public int Id { get; set; }
    public string? ShortDescription { get; set; }
    public string? Type { get; set; }
    public string? Remark { get; set; }
    public string? ItemCodeFrom { get; set; }
    public string? ItemCodeTo { get; set; }
    public string? FilterItemUser { get; set; }
    public string? ForItemCalculation { get; set; }
    public string? FilterString { get; set; }
    public int? FilterIncomingGoods { get; set; }
    public string? ItemGroup { get; set; }
    public string? Group { get; set; }
    public string? ItemProperty { get; set; }
    public string? Variant { get; set; }
    public bool EnterCalculationPrice { get; set; }
    public string? PriceListName { get; set; }
    public string? PriceListNumber { get; set; }
    public string? Reference { get; set; }
    public string? CalculationPriceReference { get; set; }
    public string? SchemaId { get; set; }
    public string? MaterialValuation { get; set; }
    public string? MaterialValuation2 { get; set; }
    public bool ManufacturedPart { get; set; }
    public bool PurchasedEnterCalculationPrice { get; set; }
    public string? PurchasedPriceListName { get; set; }
    public string? PurchasedPriceListNumber { get; set; }
    public string? PurchasedReference { get; set; }
    public string? PurchasedCalculationPriceReference { get; set; }
    public string? PurchasedSchemaId { get; set; }
    public string? PurchasedMaterialValuation { get; set; }
    public string? PurchasedMaterialValuation2 { get; set; }
    public bool PurchasedPart { get; set; }
    public bool OneLevel { get; set; }
    public bool OneLevelLinked { get; set; }
    public bool IncludeLockedItems { get; set; }
    public bool AutomaticCalculation { get; set; }
    public bool InOneTask { get; set; }
    public bool CalculatePerWarehouse { get; set; }
    public bool SpecialPrice { get; set; }
    public bool BlanketAgreementPrice { get; set; }
    public bool SaveFull { get; set; }
    public string? WarehouseCodes { get; set; }
    public int? Vri { get; set; }
    public int? ErrorFlag { get; set; }
    public string? StatusInfo { get; set; }
    public string? VersionId { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
