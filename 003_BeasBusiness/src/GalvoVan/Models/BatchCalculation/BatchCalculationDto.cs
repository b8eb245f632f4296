/*
 * Carries a batch calculation header across the public boundary: the Id, the saved criteria with
 * the yes/no options as bool, the created and modified audit fields and a LastCalculated time.
 * Unlike BatchCalculationDomain, it also includes Id, ForItemCalculation and the audit fields.
 */
namespace BeasBusiness.Models.BatchCalculation;

public class BatchCalculationDto
{
    /// <summary>
    /// Corresponds to the header table's identity column; as a plain int it reads 0 until it is
    /// set.
    /// </summary>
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
    /// <summary>
    /// A bool here, where BatchCalculationDB stores the option as a one-character string.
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
    /// <summary>
    /// Vri and ErrorFlag stay nullable ints here, unlike the options that are turned into bool.
    /// </summary>
    public int? Vri { get; set; }
    public int? ErrorFlag { get; set; }
    public string? StatusInfo { get; set; }
    public string? VersionId { get; set; }

    /// <summary>
    /// No column on BatchCalculationDB backs this property.
    /// </summary>
    public DateTime? LastCalculated { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
