/*
 * Maps one row of the BEAS_APLATZ table to an Entity Framework Core entity keyed by Code. Every
 * column other than the key is nullable, so a row may leave any of them empty. Text columns get a
 * maximum length through StringLength, and decimal columns get a fixed precision. The class only
 * declares the mapping and holds no logic; its attributes also register it for permissions and
 * auditing. Several properties share names with ResourceDomain, which holds the range checks for
 * them.
 */
using BeasBusiness.Models.Audit;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Resource;

/// <summary>
/// Registers the entity under the permission key "resources" with the shown category and module,
/// and marks it auditable under the name "Resource" in category "MasterData".
/// </summary>
[PermissionResource("resources", Category = "Master Data", Module = "Resources")]

[Table("BEAS_APLATZ")]
[PrimaryKey("Code")]
[Auditable("Resource", Category = "MasterData")]
internal class ResourceDB
{
    /// <summary>
    /// Both this Key attribute and the class-level PrimaryKey("Code") name the same single
    /// property, so the key has one column only. Because the property is required, every object
    /// initializer must set it, and the value is limited to 20 characters.
    /// </summary>
    [Key]
    [Column("APLATZ_ID")]
    [StringLength(20)]
    public required string Code { get; set; }

    /// <summary>
    /// The entity itself allows a null description of up to 100 characters; ResourceDomain.Validate
    /// is where a blank description is rejected on create.
    /// </summary>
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
    /// Precision(18, 6) allows 18 digits in all, 6 of them after the point, so the largest value is
    /// 999999999999.999999. The same setting is used for every decimal column below.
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
    /// ResourceDomain.Validate checks a property of the same name and accepts values above 0 and up
    /// to 24. It also accepts 0 when the resource is a group resource.
    /// </summary>
    [Column("SOLLKAPSTDTAG")]
    [Precision(18, 6)]
    public decimal? CapacityHoursPerDay { get; set; }

    /// <summary>
    /// ResourceDomain.Validate limits a property of the same name to the range 0 through 9999.
    /// </summary>
    [Column("ANZMASCHPERS")]
    [Precision(18, 6)]
    public decimal? MachinePersonCount { get; set; }

    /// <summary>
    /// ResourceDomain.Validate rejects zero or negative values for a property of the same name.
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

    /// <summary>
    /// There are five marginal labor parts: direct, indirect, other, depreciation and allocation.
    /// The five fixed parts starting at FixedDirectLabor repeat the same split.
    /// </summary>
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
    /// This flag is stored as an integer, unlike the one-character string flags such as Outsourcing
    /// and Active further down.
    /// </summary>
    [Column("COSTEXTENTED")]
    public int? CostExtended { get; set; }

    /// <summary>
    /// Processing, post-processing and auxiliary each have a full-cost value, an overhead value and
    /// a 20-character time type id. The personal-cost group further down uses the same layout.
    /// </summary>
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

    /// <summary>
    /// This is an integer flag that goes with the personal-cost overhead, full-cost and time type
    /// columns below it.
    /// </summary>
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

    [Column("KOSTEN_VOM")]
    public DateTime? CostValidFrom { get; set; }

    /// <summary>
    /// Outsourcing, IsGroupResource, CapacityCheckLimit, MultiOrderOperation and Active are
    /// one-character strings. The entity does not limit which characters they may hold.
    /// </summary>
    [Column("AUSWAERTSBEARBEITUNG")]
    [StringLength(1)]
    public string? Outsourcing { get; set; }

    /// <summary>
    /// ResourceDomain.Validate rejects negative values for a property of the same name.
    /// </summary>
    [Column("UEBERGANGSZEIT")]
    [Precision(18, 6)]
    public decimal? TransitionTime { get; set; }

    /// <summary>
    /// ResourceDomain treats only "J" or "Y" here as a group resource, and that relaxes its
    /// capacity-hours check.
    /// </summary>
    [Column("GRUPPENPLATZ")]
    [StringLength(1)]
    public string? IsGroupResource { get; set; }

    [Column("KAPACHECKLIMIT")]
    [StringLength(1)]
    public string? CapacityCheckLimit { get; set; }

    /// <summary>
    /// ResourceDomain.Validate requires a property of the same name to be 0 or greater.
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

    /// <summary>
    /// Image1 to Image3 each hold up to 254 characters.
    /// </summary>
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
    /// This column has no StringLength, so the model sets no maximum length for it.
    /// </summary>
    [Column("DOCUMENTS")]
    public string? Documents { get; set; }

    [Column("LOSGR_MIN")]
    [Precision(18, 6)]
    public decimal? MinLotSize { get; set; }

    [Column("LOSGR_MAX")]
    [Precision(18, 6)]
    public decimal? MaxLotSize { get; set; }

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
    /// The column name is used exactly as written, in mixed case, unlike most other columns.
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
    /// The branch is stored as a number and a name of up to 100 characters.
    /// </summary>
    [Column("BPLId")]
    public int? BranchId { get; set; }

    [Column("BPLName")]
    [StringLength(100)]
    public string? BranchName { get; set; }

    /// <summary>
    /// UDF1 through UDF15 are identical nullable text columns of up to 50 characters each.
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
    /// Remark holds up to 254 characters.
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
    /// The created and modified timestamps and user names are plain columns; nothing in this class
    /// fills them in. The user names are limited to 25 characters.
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
