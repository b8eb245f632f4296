/*
 * Maps each row of the BEAS_APLATZ table to one EF Core entity, column by column, with Code as its
 * only key. The Key attribute and the class-level PrimaryKey attribute both name Code. Every other
 * property is nullable, so any of those columns may be empty in a row. The class-level attributes
 * register the entity under the permission resource "resources" and the audit name "Resource".
 * Decimal amounts are stored with precision 18 and scale 6. Text lengths are capped by
 * StringLength. Yes/no style columns appear in two forms: some as one-character strings and some
 * as nullable ints.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Resource;

/// <summary>
/// Database entity for BEAS_APLATZ rows.
/// </summary>
[PermissionResource("resources", Category = "Master Data", Module = "Resources")]
[Table("BEAS_APLATZ")]
[PrimaryKey(nameof(Code))]
[Auditable("Resource", Category = "MasterData")]
internal class ResourceDB
{
    /// <summary>
    /// The primary key: the required modifier means any object initializer must set it, and
    /// StringLength caps it at 20 characters.
    /// </summary>
    [Key]
    [Column("APLATZ_ID")]
    [StringLength(20)]
    public required string Code { get; set; }

    [Column("BEZ")]
    [StringLength(100)]
    public string? Description { get; set; }

    [Column("RESOURCETYPE")]
    [StringLength(20)]
    public string? ResourceType { get; set; }

    [Column("KSTST_ID")]
    [StringLength(20)]
    public string? CostCenterId { get; set; }

    /// <summary>
    /// Precision(18, 6) allows 18 digits in total with 6 after the point, so at most 12 digits
    /// before it; every decimal column below uses the same setting.
    /// </summary>
    [Column("PROZVERTZEIT")]
    [Precision(18, 6)]
    public decimal? ProcessingTimePercent { get; set; }

    [Column("PROZERHZEIT")]
    [Precision(18, 6)]
    public decimal? SetupTimePercent { get; set; }

    [Column("VOLLKSTBED")]
    [Precision(18, 6)]
    public decimal? FullCostProcessing { get; set; }

    [Column("GKBED")]
    [Precision(18, 6)]
    public decimal? OverheadProcessing { get; set; }

    [Column("VOLLKSTEINR")]
    [Precision(18, 6)]
    public decimal? FullCostSetup { get; set; }

    [Column("GKEINR")]
    [Precision(18, 6)]
    public decimal? OverheadSetup { get; set; }

    /// <summary>
    /// The domain model's property of the same name only accepts values greater than 0 and at most
    /// 24, except that zero or less is allowed for group resources.
    /// </summary>
    [Column("SOLLKAPSTDTAG")]
    [Precision(18, 6)]
    public decimal? CapacityHoursPerDay { get; set; }

    [Column("ANZMASCHPERS")]
    [Precision(18, 6)]
    public decimal? MachinePersonCount { get; set; }

    /// <summary>
    /// The domain model rejects zero or negative values for its TimeEfficiency when one is given.
    /// </summary>
    [Column("ZEITGRAD")]
    [Precision(18, 6)]
    public decimal? TimeEfficiency { get; set; }

    [Column("GRUPPE")]
    [StringLength(20)]
    public string? Group { get; set; }

    [Column("SACHB_ID")]
    [StringLength(20)]
    public string? ResponsiblePerson { get; set; }

    [Column("STANDORT")]
    [StringLength(50)]
    public string? Location { get; set; }

    [Column("GRENZ_DIREKT_LOHN")]
    [Precision(18, 6)]
    public decimal? MarginalDirectLabor { get; set; }

    [Column("GRENZ_INDIREKT_LOHN")]
    [Precision(18, 6)]
    public decimal? MarginalIndirectLabor { get; set; }

    [Column("GRENZ_SONSTIGES_LOHN")]
    [Precision(18, 6)]
    public decimal? MarginalOtherLabor { get; set; }

    [Column("GRENZ_ABSCHREIBUNG_LOHN")]
    [Precision(18, 6)]
    public decimal? MarginalDepreciationLabor { get; set; }

    [Column("GRENZ_UMLAGE_LOHN")]
    [Precision(18, 6)]
    public decimal? MarginalAllocationLabor { get; set; }

    [Column("FIX_DIREKT_LOHN")]
    [Precision(18, 6)]
    public decimal? FixedDirectLabor { get; set; }

    [Column("FIX_INDIREKT_LOHN")]
    [Precision(18, 6)]
    public decimal? FixedIndirectLabor { get; set; }

    [Column("FIX_SONSTIGES_LOHN")]
    [Precision(18, 6)]
    public decimal? FixedOtherLabor { get; set; }

    [Column("FIX_ABSCHREIBUNG_LOHN")]
    [Precision(18, 6)]
    public decimal? FixedDepreciationLabor { get; set; }

    [Column("FIX_UMLAGE_LOHN")]
    [Precision(18, 6)]
    public decimal? FixedAllocationLabor { get; set; }

    /// <summary>
    /// This flag is an int column rather than a one-character string like Outsourcing or
    /// IsGroupResource.
    /// </summary>
    [Column("COSTEXTENTED")]
    public int? CostExtended { get; set; }

    [Column("TRVK")]
    [Precision(18, 6)]
    public decimal? ProcessingFullCost { get; set; }

    [Column("TRGK")]
    [Precision(18, 6)]
    public decimal? ProcessingOverhead { get; set; }

    [Column("TRTIMETYPE_ID")]
    [StringLength(20)]
    public string? ProcessingTimeTypeId { get; set; }

    [Column("TETIMETYPE_ID")]
    [StringLength(20)]
    public string? SetupTimeTypeId { get; set; }

    [Column("TNVK")]
    [Precision(18, 6)]
    public decimal? PostProcessingFullCost { get; set; }

    [Column("TNGK")]
    [Precision(18, 6)]
    public decimal? PostProcessingOverhead { get; set; }

    [Column("TNTIMETYPE_ID")]
    [StringLength(20)]
    public string? PostProcessingTimeTypeId { get; set; }

    [Column("THVK")]
    [Precision(18, 6)]
    public decimal? AuxiliaryFullCost { get; set; }

    [Column("THGK")]
    [Precision(18, 6)]
    public decimal? AuxiliaryOverhead { get; set; }

    [Column("THTIMETYPE_ID")]
    [StringLength(20)]
    public string? AuxiliaryTimeTypeId { get; set; }

    [Column("PCOSTAKTIV")]
    public int? PersonalCostActive { get; set; }

    [Column("PCOSTGK")]
    [Precision(18, 6)]
    public decimal? PersonalCostOverhead { get; set; }

    [Column("PCOSTVK")]
    [Precision(18, 6)]
    public decimal? PersonalCostFullCost { get; set; }

    [Column("PTIMETYPE_ID")]
    [StringLength(20)]
    public string? PersonalTimeTypeId { get; set; }

    /// <summary>
    /// Nullable, so a row may carry cost values without a start date.
    /// </summary>
    [Column("KOSTEN_VOM")]
    public DateTime? CostValidFrom { get; set; }

    /// <summary>
    /// A one-character flag column; StringLength(1) rejects longer values.
    /// </summary>
    [Column("AUSWAERTSBEARBEITUNG")]
    [StringLength(1)]
    public string? Outsourcing { get; set; }

    [Column("UEBERGANGSZEIT")]
    [Precision(18, 6)]
    public decimal? TransitionTime { get; set; }

    /// <summary>
    /// ResourceDomain treats exactly "J" or "Y" as a group resource. Any other value, including
    /// lowercase or null, counts as an ordinary resource there.
    /// </summary>
    [Column("GRUPPENPLATZ")]
    [StringLength(1)]
    public string? IsGroupResource { get; set; }

    [Column("KAPACHECKLIMIT")]
    [StringLength(1)]
    public string? CapacityCheckLimit { get; set; }

    /// <summary>
    /// The domain model requires a value of 0 or more when one is set.
    /// </summary>
    [Column("POOLGRENZE")]
    public int? PoolLimit { get; set; }

    [Column("MEHRAUFTRAGSBEDIENUNG")]
    [StringLength(1)]
    public string? MultiOrderOperation { get; set; }

    [Column("SINGLEUSER")]
    public int? SingleUser { get; set; }

    [Column("SAME_STARTENDTIME")]
    public int? SameStartEndTime { get; set; }

    [Column("PRAEMBER_ID")]
    [StringLength(20)]
    public string? PreamblerId { get; set; }

    [Column("BILD1")]
    [StringLength(254)]
    public string? Image1 { get; set; }

    [Column("BILD2")]
    [StringLength(254)]
    public string? Image2 { get; set; }

    [Column("BILD3")]
    [StringLength(254)]
    public string? Image3 { get; set; }

    /// <summary>
    /// The only text column here without a StringLength, so no maximum length comes from this
    /// class.
    /// </summary>
    [Column("DOCUMENTS")]
    public string? Documents { get; set; }

    [Column("LOSGR_MIN")]
    [Precision(18, 6)]
    public decimal? MinLotSize { get; set; }

    [Column("LOSGR_MAX")]
    [Precision(18, 6)]
    public decimal? MaxLotSize { get; set; }

    /// <summary>
    /// These int columns hold planning and display settings as plain numbers; nothing in this class
    /// restricts their values.
    /// </summary>
    [Column("APSVIEW")]
    public int? ApsView { get; set; }

    [Column("KAPAPLANUNG")]
    public int? CapacityPlanning { get; set; }

    [Column("COLOR_ID")]
    public int? ColorId { get; set; }

    [Column("OPTIMIZED_SORT")]
    public int? OptimizedSort { get; set; }

    [Column("OPTIMIZED_ID")]
    public int? OptimizedId { get; set; }

    /// <summary>
    /// This column name and not_divide_time below are written in mixed or lower case, unlike the
    /// uppercase names elsewhere; they are passed to the database exactly as spelled in Column.
    /// </summary>
    [Column("Active")]
    [StringLength(1)]
    public string? Active { get; set; }

    [Column("not_divide_time")]
    public int? NotDivideTime { get; set; }

    [Column("BITMAP_ID")]
    [StringLength(50)]
    public string? BitmapId { get; set; }

    [Column("LAYERPLAN")]
    [StringLength(50)]
    public string? LayerPlan { get; set; }

    /// <summary>
    /// BranchId and BranchName come from the columns BPLId and BPLName and are stored side by side;
    /// this class does not link them to any other entity.
    /// </summary>
    [Column("BPLId")]
    public int? BranchId { get; set; }

    [Column("BPLName")]
    [StringLength(100)]
    public string? BranchName { get; set; }

    /// <summary>
    /// UDF1 through UDF15 are fifteen free-text columns, each capped at 50 characters, with no
    /// meaning assigned in this class.
    /// </summary>
    [Column("UDF1")]
    [StringLength(50)]
    public string? UDF1 { get; set; }

    [Column("UDF2")]
    [StringLength(50)]
    public string? UDF2 { get; set; }

    [Column("UDF3")]
    [StringLength(50)]
    public string? UDF3 { get; set; }

    [Column("UDF4")]
    [StringLength(50)]
    public string? UDF4 { get; set; }

    [Column("UDF5")]
    [StringLength(50)]
    public string? UDF5 { get; set; }

    [Column("UDF6")]
    [StringLength(50)]
    public string? UDF6 { get; set; }

    [Column("UDF7")]
    [StringLength(50)]
    public string? UDF7 { get; set; }

    [Column("UDF8")]
    [StringLength(50)]
    public string? UDF8 { get; set; }

    [Column("UDF9")]
    [StringLength(50)]
    public string? UDF9 { get; set; }

    [Column("UDF10")]
    [StringLength(50)]
    public string? UDF10 { get; set; }

    [Column("UDF11")]
    [StringLength(50)]
    public string? UDF11 { get; set; }

    [Column("UDF12")]
    [StringLength(50)]
    public string? UDF12 { get; set; }

    [Column("UDF13")]
    [StringLength(50)]
    public string? UDF13 { get; set; }

    [Column("UDF14")]
    [StringLength(50)]
    public string? UDF14 { get; set; }

    [Column("UDF15")]
    [StringLength(50)]
    public string? UDF15 { get; set; }

    /// <summary>
    /// Free-text remark, capped at 254 characters like the image paths above.
    /// </summary>
    [Column("BEMERKUNG")]
    [StringLength(254)]
    public string? Remark { get; set; }

    [Column("PO_WHS")]
    [StringLength(20)]
    public string? PurchaseOrderWarehouse { get; set; }

    [Column("WMS_PRODLINE")]
    [StringLength(50)]
    public string? WmsProductionLine { get; set; }

    /// <summary>
    /// Creation and last-change stamps, with users capped at 25 characters; this class does not
    /// fill them itself.
    /// </summary>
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
