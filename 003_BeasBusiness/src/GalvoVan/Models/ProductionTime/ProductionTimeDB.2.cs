/*
 * EF Core entity for table BEAS_ARBZEIT, where each row is one production-time booking keyed by
 * BUCHNR_ID. The row holds its start, end and booked time, its quantities, several cost figures,
 * audit stamps and many user-defined columns. The navigation properties at the end expose the
 * related routing operation, person, resource, work order, position and timer session. The
 * class-level attributes register it as the "production-times" permission resource and exclude it
 * from auditing.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.TimeOperator;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ProductionTime;

[Table("BEAS_ARBZEIT")]
[PrimaryKey(nameof(BuchNrId))]
[PermissionResource("production-times", Category = "Master Data", Module = "BOM & Routing")]
[NotAuditable("Append-only production-time records")]
internal class ProductionTimeDB
{
    /// <summary>
    /// Names the same property as the class-level PrimaryKey attribute, so BuchNrId is the only
    /// key; the two attributes must be kept in step if the key changes.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Key]
    [Column("BUCHNR_ID")]
    public int BuchNrId { get; set; }

    /// <summary>
    /// Not nullable, so every row EF reads needs a value here. This is the same BELNR_ID that
    /// OPRJ's U_beas_belnr_id carries for a work order.
    /// </summary>
    [Column("BELNR_ID")]
    public int BelnrId { get; set; }

    /// <summary>
    /// Pairs with BelnrId the same way OPRJ's U_beas_belpos_id carries BELPOS_ID for a position.
    /// </summary>
    [Column("BELPOS_ID")]
    public int BelposId { get; set; }

    [Column("POS_ID")]
    public int PosId { get; set; }

    [Column("TYP")]
    [StringLength(1)]
    public string? Typ { get; set; }

    [Column("AUFTRAG")]
    [StringLength(50)]
    public string? Auftrag { get; set; }

    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersId { get; set; }

    [Column("ANFZEIT")]
    public DateTime? AnfZeit { get; set; }

    [Column("ENDZEIT")]
    public DateTime? EndZeit { get; set; }

    /// <summary>
    /// Unlike AnfZeit and EndZeit, this is non-nullable, so a NULL in ZEIT fails when EF
    /// materialises the row.
    /// </summary>
    [Column("ZEIT")]
    public decimal Zeit { get; set; }

    [Column("ABGKZ")]
    public bool? Abgkz { get; set; }

    [Column("APLATZ_ID")]
    [StringLength(20)]
    public string? APlatzId { get; set; }

    [Column("KSTST_ID")]
    [StringLength(20)]
    public string? KststId { get; set; }

    /// <summary>
    /// The costs come in GK/VK pairs (here, RUEST_, ADDITIONAL_PC_, ADDITIONAL_COST_, PCOST and
    /// ADDITIONAL_PCOST). Each half is mapped separately, so code that fills one half should handle
    /// its partner as well.
    /// </summary>
    [Column("KOSTEN_GK")]
    public decimal? KostenGk { get; set; }

    [Column("KOSTEN_VK")]
    public decimal? KostenVk { get; set; }

    [Column("RUEST_GK")]
    public decimal? RuestGk { get; set; }

    [Column("RUEST_VK")]
    public decimal? RuestVk { get; set; }

    [Column("MENGE_GUT")]
    public decimal? MengeGut { get; set; }

    [Column("MENGE_SCHLECHT")]
    public decimal? MengeSchlecht { get; set; }

    [Column("GRUND")]
    [StringLength(255)]
    public string? Grund { get; set; }

    [Column("AUSWAERTSBEARBEITUNG")]
    public bool? Auswaertsbearbeitung { get; set; }

    [Column("RESOURCENPOS_ID")]
    public int? ResourcenposId { get; set; }

    /// <summary>
    /// These audit columns are plain mapped properties, and nothing in this class fills them, so
    /// any code that writes a row has to set them itself.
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

    /// <summary>
    /// This and the next three columns form a separate quantity set alongside MengeGut and
    /// MengeSchlecht, with its own unit (RmMe) and factor (RmFaktor), and nothing here converts
    /// between the two sets.
    /// </summary>
    [Column("MENGE_GUT_RM")]
    public decimal? MengeGutRm { get; set; }

    [Column("MENGE_SCHLECHT_RM")]
    public decimal? MengeSchlechtRm { get; set; }

    [Column("RM_ME")]
    [StringLength(20)]
    public string? RmMe { get; set; }

    [Column("RM_FAKTOR")]
    public decimal? RmFaktor { get; set; }

    [Column("BatchNum")]
    [StringLength(40)]
    public string? BatchNum { get; set; }

    /// <summary>
    /// The UDF columns here are limited to 50 characters, whereas ProductionTypeDB uses 100 for its
    /// UDFs, so lengths must not be copied between entities.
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

    [Column("TIMETYPE_ID")]
    [StringLength(20)]
    public string? TimeTypeId { get; set; }

    [Column("JOURNALENTRY")]
    public bool? JournalEntry { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("ADDITIONAL_PC_GK")]
    public decimal? AdditionalPcGk { get; set; }

    [Column("ADDITIONAL_PC_VK")]
    public decimal? AdditionalPcVk { get; set; }

    [Column("ADDITIONAL_COST_GK")]
    public decimal? AdditionalCostGk { get; set; }

    [Column("ADDITIONAL_COST_VK")]
    public decimal? AdditionalCostVk { get; set; }

    /// <summary>
    /// Its length of 20 matches OPRJ's PrjCode as mapped in ProjectDB.Code.
    /// </summary>
    [Column("Project")]
    [StringLength(20)]
    public string? Project { get; set; }

    [Column("PTIMETYPE_ID")]
    [StringLength(20)]
    public string? PTimeTypeId { get; set; }

    [Column("PCOSTGK")]
    public decimal? PCostGk { get; set; }

    [Column("PCOSTVK")]
    public decimal? PCostVk { get; set; }

    [Column("EXTERNAL_COST")]
    public decimal? ExternalCost { get; set; }

    [Column("ADDITIONAL_PCOSTGK")]
    public decimal? AdditionalPCostGk { get; set; }

    [Column("ADDITIONAL_PCOSTVK")]
    public decimal? AdditionalPCostVk { get; set; }

    /// <summary>
    /// This is an int rather than a bool like the other flags, so any integer the column holds is
    /// read as is.
    /// </summary>
    [Column("CANCEL")]
    public int? Cancel { get; set; }

    [Column("PROCESS_ID")]
    public int? ProcessId { get; set; }

    [Column("TIMEFACTOR")]
    public decimal? TimeFactor { get; set; }

    [Column("WKZ_ID")]
    [StringLength(20)]
    public string? WkzId { get; set; }

    /// <summary>
    /// Its column name matches BEAS_PRJ_LINE's PRJUID key (ProjectTaskDB.Prjuid), which identifies
    /// a project task line.
    /// </summary>
    [Column("PRJUID")]
    public int? PrjUid { get; set; }

    [Column("DisplayName")]
    [StringLength(100)]
    public string? DisplayName { get; set; }

    [Column("PostInDocEntry")]
    public int? PostInDocEntry { get; set; }

    [Column("PostOutDocEntry")]
    public int? PostOutDocEntry { get; set; }

    [Column("STATIONNAME")]
    [StringLength(30)]
    public string? StationName { get; set; }

    [Column("SlaveFromMaster")]
    public int? SlaveFromMaster { get; set; }

    [Column("BPLId")]
    public int? BplId { get; set; }

    [Column("BPLName")]
    [StringLength(100)]
    public string? BplName { get; set; }

    /// <summary>
    /// LogInfo has no StringLength, so the model places no length limit on it.
    /// </summary>
    [Column("LogInfo")]
    public string? LogInfo { get; set; }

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

    [Column("PostInBoMDocEntry")]
    public int? PostInBomDocEntry { get; set; }

    /// <summary>Navigation to the routing operation this time belongs to.</summary>
    public virtual WorkOrderRoutingDB? Operation { get; set; }

    /// <summary>Navigation to the person who did this time.</summary>
    public virtual PersonnelDB? Personnel { get; set; }

    /// <summary>Navigation to the resource (machine/work centre) used for this time.</summary>
    public virtual ResourceDB? Resource { get; set; }

    /// <summary>Navigation to the work order this time belongs to.</summary>
    public virtual WorkOrderDB? WorkOrder { get; set; }

    /// <summary>Navigation to the work-order position this time belongs to.</summary>
    public virtual WorkOrderPositionDB? Position { get; set; }

    /// <summary>Navigation to the timer session that recorded this time.</summary>
    public virtual TimeOperatorDB? TimeOperator { get; set; }
}
