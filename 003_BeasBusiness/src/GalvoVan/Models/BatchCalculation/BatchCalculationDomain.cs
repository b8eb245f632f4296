/*
 * Holds the editable values of a batch calculation header, without the Id and without the created
 * and modified audit fields, and with the yes/no options as bool instead of the table's strings
 * and ints. Validate checks that the short description is present and that several string values
 * fit the column lengths BatchCalculationDB declares. It gathers every failure first and then
 * throws one ValidationException whose message joins them with spaces, so a caller sees all the
 * problems at once.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BatchCalculation;

// The value part of a calculation header: the saved criterion columns and flags.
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

    public void Validate()
    {
        var errors = new List<string>();
        // Null, empty or whitespace-only text counts as missing; otherwise the length is measured
        // after trimming, so three spaces on each side of 200 letters still pass.
        if (string.IsNullOrWhiteSpace(ShortDescription))
        {
            errors.Add("Short description is required.");
        }
        else if (ShortDescription.Trim().Length > 200)
        {
            errors.Add("Short description must not exceed 200 characters.");
        }
        // A null value makes the lifted comparison false, so null passes these checks: Type null
        // or "A" passes, while "AB" fails.
        if (Type?.Length > 1) { errors.Add("Type must be a single character."); }
        if (Remark?.Length > 100) { errors.Add("Remark must not exceed 100 characters."); }
        // Both item codes share one message, so when both are too long the message still appears
        // only once.
        if (ItemCodeFrom?.Length > 50 || ItemCodeTo?.Length > 50) { errors.Add("Item codes must not exceed 50 characters."); }
        if (SchemaId?.Length > 20 || PurchasedSchemaId?.Length > 20) { errors.Add("Schema id must not exceed 20 characters."); }
        if (PriceListNumber?.Length > 6 || PurchasedPriceListNumber?.Length > 6) { errors.Add("Price list number must not exceed 6 characters."); }
        if (Variant?.Length > 1) { errors.Add("Variant must be a single character."); }
        if (WarehouseCodes?.Length > 1024) { errors.Add("Warehouse codes must not exceed 1024 characters."); }
        // With no failures the method returns without throwing.
        if (errors.Count > 0)
        {
            throw new ValidationException(string.Join(" ", errors));
        }
    }
}
