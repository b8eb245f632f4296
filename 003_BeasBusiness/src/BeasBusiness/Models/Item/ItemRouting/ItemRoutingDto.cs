using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Item.ItemRouting;

/// <summary>
/// API shape of one work-plan operation of an item. ItemCode plus PositionId identify the
/// operation, and PositionId here admits 0. The alternative, parallel and tool DTOs require it to
/// be at least 1.
/// </summary>
public class ItemRoutingDto
{
    // --- Route Headers properties ---

    /// <summary>
    /// Unique identifier of the item.
    /// </summary>
    [MinLength(1)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// Unique number of the work plan operation.
    /// </summary>
    [Range(0, int.MaxValue)]
    public required int PositionId { get; set; }

    /// <summary>
    /// Text of the operation. Displayed in dialogs as Label column.
    /// </summary>
    public string? PositionText { get; set; }

    /// <summary>
    /// Short identifier (code) of the operation. Displayed as shortcut in dialogs.
    /// </summary>
    public string? OperationCode { get; set; }

    /// <summary>
    /// Descriptive text for the operation.
    /// </summary>
    public string? OperationDescription { get; set; }

    /// <summary>
    /// Specifies the operation type. Can be H (Hands), M (Machine), T (Tool), S (Subcontract).
    /// </summary>
    public string? OperationType { get; set; }

    /// <summary>
    /// Unique identifier of the production resource that the operation will be carried out on.
    /// </summary>
    public string? ResourceCode { get; set; }

    /// <summary>
    /// Setup time required in Time Unit (Default: 0).
    /// </summary>
    [Range(0.0, double.MaxValue)]
    public decimal SetupTime { get; set; }

    /// <summary>
    /// Process time required in Time Unit (Default: 0).
    /// </summary>
    [Range(0.0, double.MaxValue)]
    public decimal ProcessTime { get; set; }

    /// <summary>
    /// Start date of the validity period of the operation (Display only).
    /// </summary>
    public DateTime? ValidDateFrom { get; set; }

    /// <summary>
    /// End date of the validity period of the operation (Display only).
    /// </summary>
    public DateTime? ValidDateTo { get; set; }

    /// <summary>
    /// Version number of the item. Used as reference for Valid from.
    /// </summary>
    public string? IVersionFrom { get; set; }

    /// <summary>
    /// Version number of the item. Used as reference for Valid to.
    /// </summary>
    public string? IVersionTo { get; set; }

    /// <summary>
    /// Version number range text, e.g. "1-5".
    /// </summary>
    public string? IVersionRange { get; set; }

    /// <summary>
    /// Defines the percentage of produced parts that may be scrap.
    /// </summary>
    public decimal? ScrapPercent { get; set; }

    /// <summary>
    /// Defines the absolute quantity in the item's base unit that may be scrap.
    /// </summary>
    public decimal? ScrapFixedQty { get; set; }

    /// <summary>
    /// Indicates how many parts are produced for a specified number of production UoM.
    /// </summary>
    public int? FactorPerProductionUoM { get; set; }

    /// <summary>
    /// Defines the unit in which confirmations will be carried out.
    /// Accepted values: 'B' (Base Unit), 'P' (Production Unit).
    /// </summary>
    public string? ConfirmInUnits { get; set; }

    /// <summary>
    /// Indicates whether the operation is independent or belongs to another operation.
    /// Only used for collecting orders.
    /// </summary>
    public int? SlaveOpBelongsToMaster { get; set; }

    /// <summary>
    /// The operation will not be displayed in the pre-calculation dialog.
    /// </summary>
    public bool InvisibleInPrecalculation { get; set; } = false;

    /// <summary>
    /// The operation will only appear as text of a variant record in the pre-calculation dialog.
    /// </summary>
    public bool ValueOnlyInPrecalculation { get; set; } = false;

    /// <summary>
    /// The employee will not be able to log in automatically to this operation.
    /// </summary>
    public bool LoginBlock { get; set; } = false;

    /// <summary>
    /// It is not possible to close an order if this operation has not been fully processed.
    /// </summary>
    public bool BlockClosingWithLessQty { get; set; } = false;

    /// <summary>
    /// The operation will not be displayed in the post-calculation dialog.
    /// </summary>
    public bool InvisibleInPostCalculation { get; set; } = false;

    /// <summary>
    /// A check mark means the operation is a resource optimization position.
    /// </summary>
    public bool ResourceOptimization { get; set; } = false;

    /// <summary>
    /// Variables that are needed for each essential operation, y=required, n=not required.
    /// Internal raw storage.
    /// </summary>
    [JsonIgnore]
    [NotMapped]
    internal string? VariantsRaw { get; set; }

    /// <summary>
    /// Variables that are needed for each essential operation. Deserialized from VariantsRaw.
    /// </summary>
    public bool[]? Variants
    {
        // The getter builds a fresh array on every read. Changing an element of the returned array
        // does not change VariantsRaw; assign the whole array back to store it.
        get
        {
            // If VariantsRaw is null or empty, the result is 26 false flags rather than null, so
            // callers always get 26 entries.
            if (!string.IsNullOrEmpty(VariantsRaw))
            {
                // A short raw value is padded with 'N' up to 26 characters. For example, "JNJ"
                // becomes "JNJ" followed by 23 'N'.
                var padded = VariantsRaw.PadRight(26, 'N');
                // Only an upper-case 'J' counts as true; any other character reads as false.
                // Characters past the 26th are dropped, so "JNJ" gives true, false, true and then
                // 23 false.
                return padded.Take(26).Select(c => c == 'J').ToArray();
            }
            // This must stay a 26-element array so the getter and setter agree on the number of
            // slots.
            return new bool[26];
        }
        // The setter always writes exactly 26 characters of 'J' or 'N'. A shorter array is padded
        // with 'N', and a longer one is cut after 26 entries.
        set
        {
            // Assigning null leaves VariantsRaw unchanged. It does not clear the stored flags.
            if (value == null) return;
            // The width of 26 matches the getter's padding and Take(26); change all three
            // together.
            var chars = new char[26];
            // For example, [true, false, true] is stored as "JNJ" followed by 23 'N'.
            for (int i = 0; i < 26; i++)
                chars[i] = i < value.Length && value[i] ? 'J' : 'N';
            // The raw form is what is kept, because VariantsRaw is [JsonIgnore] and [NotMapped]
            // while Variants is the serialized form.
            VariantsRaw = new string(chars);
        }
    }

    /// <summary>
    /// GUID of the attachment 1.
    /// </summary>
    public string? Attachment1 { get; set; }

    /// <summary>
    /// Guid of the attachment 2.
    /// </summary>
    public string? Attachment2 { get; set; }

    /// <summary>
    /// Guid of the attachment 3.
    /// </summary>
    public string? Attachment3 { get; set; }

    /// <summary>
    /// Name of the bitmap.
    /// </summary>
    public string? BitmapName { get; set; }

    /// <summary>
    /// Id of the color matching the operation card colour in the tracking plan.
    /// </summary>
    public int? ColorId { get; set; }

    /// <summary>
    /// Determines whether a transaction can be synchronized.
    /// </summary>
    public int? NonSynchronized { get; set; }

    /// <summary>
    /// Defines a default cost center.
    /// </summary>
    public string? CostCenterId { get; set; }

    /// <summary>
    /// Indicates changes in the master data.
    /// </summary>
    public string? TimeRecordingFlag { get; set; }

    /// <summary>
    /// Indicates changes in the master data.
    /// </summary>
    public DateTime? TimeRecordingDate { get; set; }

    /// <summary>
    /// Set up time for the second personnel or second type of personnel.
    /// </summary>
    [Range(0.0, double.MaxValue)]
    public decimal? SetupTime2 { get; set; }

    /// <summary>
    /// Manual time per entry required after the processing time has ended (Cleanup Time).
    /// </summary>
    [Range(0.0, double.MaxValue)]
    public decimal? AuxiliaryTime { get; set; }

    /// <summary>
    /// Post-processing time required after the process time and manual time has ended.
    /// </summary>
    [Range(0.0, double.MaxValue)]
    public decimal? PostProcessTime { get; set; }

    /// <summary>
    /// Number of pieces per batch for a piece count recording (normal pieces).
    /// </summary>
    [Range(SmallestPositive, double.MaxValue)]
    public decimal? Yield { get; set; }

    /// <summary>
    /// Number of parts per group for a piece count recording (additional pieces).
    /// </summary>
    [Range(SmallestPositive, double.MaxValue)]
    public decimal? Quantity { get; set; }

    /// <summary>
    /// Unlike the time fields, this value carries no range check, so negative values pass
    /// validation.
    /// </summary>
    public decimal? OverlapLimit { get; set; }

    /// <summary>
    /// Default lot size from this position.
    /// </summary>
    public decimal? LotSize { get; set; }

    /// <summary>
    /// Default partial lot size from this position.
    /// </summary>
    public decimal? PartialLotSize { get; set; }

    /// <summary>
    /// Employee group set in the work plan operation.
    /// </summary>
    public string? WageGroup { get; set; }

    /// <summary>
    /// Type of hint text that will be displayed during machine logon.
    /// </summary>
    public string? ProcessingType { get; set; }

    /// <summary>
    /// ID selected in ProcessingType.
    /// </summary>
    public string? ProcessingTypeId { get; set; }

    /// <summary>
    /// Type of multi-machine operator.
    /// N: No multi-machine, I: Individual, D: Duplicate.
    /// </summary>
    public int? MultiMachineOperator { get; set; }

    /// <summary>
    /// Production share allocation.
    /// </summary>
    public string? MultiMachineAllocation { get; set; }

    /// <summary>
    /// Allocation quantity of a position for allocation in the variable quantity per time unit.
    /// </summary>
    public decimal? MultiMachineAllocationQty { get; set; }

    /// <summary>
    /// Unit of the value entered in Qty/TimeUnit.
    /// </summary>
    public string? TimeType { get; set; }

    /// <summary>
    /// Defines quantity per unit of time.
    /// </summary>
    [Range(SmallestPositive, double.MaxValue)]
    public decimal? QuantityPerTime { get; set; }

    /// <summary>
    /// Indicates whether machine use forcing should occur when logging on.
    /// </summary>
    public bool ClockMandatory { get; set; } = false;

    /// <summary>
    /// Setting to enable one of three subcontract formulas.
    /// </summary>
    public string? ActiveFormula { get; set; }

    /// <summary>
    /// Formula value for value 1.
    /// </summary>
    public decimal? ActiveFormulaValue1 { get; set; }

    /// <summary>
    /// Formula value for value 2.
    /// </summary>
    public decimal? ActiveFormulaValue2 { get; set; }

    /// <summary>
    /// Subcontract formula string.
    /// </summary>
    public string? Formula { get; set; }

    /// <summary>
    /// Free text field.
    /// </summary>
    public string? CaftInfo { get; set; }

    /// <summary>
    /// Quality control operation ID.
    /// </summary>
    public string? QualityControlId { get; set; }

    /// <summary>
    /// Vendor ID.
    /// </summary>
    public string? VendorCode { get; set; }

    /// <summary>
    /// Conversion value for sales quantity for external partners.
    /// </summary>
    public decimal? ConfirmFactor { get; set; }

    /// <summary>
    /// Item master data ID for the external operation for generating a scheduling agreement.
    /// </summary>
    public string? SubcontractItemCode { get; set; }

    /// <summary>
    /// Subcontract flag.
    /// </summary>
    public string? SubcontractFlag { get; set; }

    /// <summary>
    /// Price of the part to operation.
    /// </summary>
    public decimal? SubcontractPrice { get; set; }

    /// <summary>
    /// Unit price of the order quantity.
    /// </summary>
    public decimal? SubcontractPricePer { get; set; }

    /// <summary>
    /// Subcontract minimum price.
    /// </summary>
    public decimal? SubcontractMinPrice { get; set; }

    /// <summary>
    /// Subcontract transport price.
    /// </summary>
    public decimal? SubcontractTransportPrice { get; set; }

    /// <summary>
    /// Subcontract transport price type.
    /// </summary>
    public int? SubcontractTransportPriceType { get; set; }

    /// <summary>
    /// Subcontract currency.
    /// </summary>
    public string? SubcontractCurrency { get; set; }

    /// <summary>
    /// Time type.
    /// </summary>
    public string? TimeTypeId { get; set; }

    /// <summary>
    /// Indicates a milestone or the end of the phase in the planning.
    /// </summary>
    public string? Milestone { get; set; }

    /// <summary>
    /// Time type ID for setup time.
    /// </summary>
    public string? SetupTimeTypeId { get; set; }

    /// <summary>
    /// Time type ID for auxiliary time.
    /// </summary>
    public string? AuxiliaryTimeTypeId { get; set; }

    /// <summary>
    /// Time type ID for post-processing time.
    /// </summary>
    public string? PostProcessTimeTypeId { get; set; }

    /// <summary>
    /// Default time type of the personnel ticket.
    /// </summary>
    public string? PersonnelTimeTypeId { get; set; }

    /// <summary>
    /// Contains script names linked to the master data, comma-separated.
    /// </summary>
    public string? Scripts { get; set; }

    /// <summary>
    /// Defines the BEAS version.
    /// </summary>
    public string? BeasVersion { get; set; }

    public int? SortId { get; set; }

    /// <summary>
    /// Instruction with which the master data is transferred.
    /// </summary>
    public string? Instructions { get; set; }

    /// <summary>
    /// Warehouse for purchase order.
    /// </summary>
    public string? PurchaseOrderWarehouse { get; set; }

    // --- UDF ---
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }

    // --- Constants ---

    /// <summary>
    /// Unit abbreviation for the times entered as per BEAS.
    /// Hardcoded internal value of the DALROREL database. Not supported to change.
    /// </summary>
    public string TimeUnitSuffix { get; set; } = "min";

    /// <summary>
    /// Type of formula.
    /// Hardcoded internal value of the DALROREL database. Not supported to change.
    /// </summary>
    public string ActiveFormulaType { get; set; } = "J";

    // --- Audit fields ---
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }

    /// <summary>
    /// Attribute arguments must be compile-time constants, hence a const. The Range checks that use
    /// it reject 0 and negatives while accepting 0.000001 and above.
    /// </summary>
    private const double SmallestPositive = 1e-6;
}
