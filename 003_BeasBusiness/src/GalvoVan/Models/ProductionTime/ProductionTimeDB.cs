/*
 * Maps each row of the BEAS_ARBZEIT table to an Entity Framework Core entity for work order time
 * bookings, with each column name spelled out in a Column attribute rather than derived from the
 * property name. The class attributes register it under the "production-times" permission resource
 * and keep it out of auditing; the reason given is that the records are append-only. Scalar
 * properties hold the stored values, and the virtual navigation properties at the end link a
 * booking to its work order, position, routing operation, personnel, resource and time operator.
 * StringLength and Precision set the length limits and decimal scale that the schema and
 * validators apply.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.TimeOperator;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.ProductionTime;

/// <summary>
/// The Description text here is shown for the permission resource, and Full Control is named as the
/// level that books, changes and cancels time receipts.
/// </summary>
[PermissionResource("production-times", Category = "Production", Module = "BOM & Routing", Description = "Work order time bookings — Full Control books, changes and cancels time receipts")]
[NotAuditable("Append-only production-time records")]
[Table("BEAS_ARBZEIT")]
[PrimaryKey(nameof(BuchNrId))]
internal class ProductionTimeDB
{
	/// <summary>
	/// Both Key and the class-level PrimaryKey name this property, so the two declarations must
	/// stay in step if the key changes. By EF Core convention a single int key is generated on add
	/// unless other mapping configuration overrides it.
	/// </summary>
	[Key, Column("BUCHNR_ID")]
	public int BuchNrId { get; set; }

	[Column("BELNR_ID")]
	public int BelnrId { get; set; }

	[Column("BELPOS_ID")]
	public int BelposId { get; set; }

	[Column("POS_ID")]
	public int PosId { get; set; }

	/// <summary>
	/// StringLength(1) allows a single-character code; it limits the column and validation, and
	/// does not trim longer input.
	/// </summary>
	[Column("TYP"), StringLength(1)]
	public string? Typ { get; set; }

	[Column("AUFTRAG"), StringLength(50)]
	public string? Auftrag { get; set; }

	[Column("PERS_ID"), StringLength(20)]
	public string? PersId { get; set; }

	[Column("ANFZEIT")]
	public DateTime? AnfZeit { get; set; }

	[Column("ENDZEIT")]
	public DateTime? EndZeit { get; set; }

	/// <summary>
	/// Zeit is the only non-nullable decimal among the booking figures, so a NULL in this column
	/// makes materialization throw. It has no Precision attribute and so takes the provider's
	/// default decimal precision, unlike RmFaktor.
	/// </summary>
	[Column("ZEIT")]
	public decimal Zeit { get; set; }

	[Column("ABGKZ")]
	public bool? Abgkz { get; set; }

	[Column("APLATZ_ID"), StringLength(20)]
	public string? APlatzId { get; set; }

	[Column("KSTST_ID"), StringLength(20)]
	public string? KststId { get; set; }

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

	[Column("GRUND"), StringLength(255)]
	public string? Grund { get; set; }

	[Column("AUSWAERTSBEARBEITUNG")]
	public bool? Auswaertsbearbeitung { get; set; }

	[Column("RESOURCENPOS_ID")]
	public int? ResourcenposId { get; set; }

	[Column("ERFTSTAMP")]
	public DateTime? CreatedTimestamp { get; set; }

	[Column("ERFUSER"), StringLength(25)]
	public string? CreatedUser { get; set; }

	[Column("ANDTSTAMP")]
	public DateTime? ModifiedTimestamp { get; set; }

	[Column("ANDUSER"), StringLength(25)]
	public string? ModifiedUser { get; set; }

	[Column("MENGE_GUT_RM")]
	public decimal? MengeGutRm { get; set; }

	[Column("MENGE_SCHLECHT_RM")]
	public decimal? MengeSchlechtRm { get; set; }

	[Column("RM_ME"), StringLength(20)]
	public string? RmMe { get; set; }

	/// <summary>
	/// Precision(27, 12) allows 27 digits in total, 12 of them after the point, which leaves 15 for
	/// the integer part; a factor with more than 12 fractional digits cannot be stored exactly.
	/// </summary>
	[Column("RM_FAKTOR"), Precision(27, 12)]
	public decimal? RmFaktor { get; set; }

	[Column("BatchNum"), StringLength(40)]
	public string? BatchNum { get; set; }

	[Column("UDF1"), StringLength(50)]
	public string? UDF1 { get; set; }

	[Column("UDF2"), StringLength(50)]
	public string? UDF2 { get; set; }

	[Column("UDF3"), StringLength(50)]
	public string? UDF3 { get; set; }

	[Column("UDF4"), StringLength(50)]
	public string? UDF4 { get; set; }

	[Column("TIMETYPE_ID"), StringLength(20)]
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

	[Column("Project"), StringLength(20)]
	public string? Project { get; set; }

	[Column("PTIMETYPE_ID"), StringLength(20)]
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

	[Column("CANCEL")]
	public int? Cancel { get; set; }

	[Column("PROCESS_ID")]
	public int? ProcessId { get; set; }

	[Column("TIMEFACTOR")]
	public decimal? TimeFactor { get; set; }

	[Column("WKZ_ID"), StringLength(20)]
	public string? WkzId { get; set; }

	[Column("PRJUID")]
	public int? PrjUid { get; set; }

	[Column("DisplayName"), StringLength(100)]
	public string? DisplayName { get; set; }

	[Column("PostInDocEntry")]
	public int? PostInDocEntry { get; set; }

	[Column("PostOutDocEntry")]
	public int? PostOutDocEntry { get; set; }

	[Column("STATIONNAME"), StringLength(30)]
	public string? StationName { get; set; }

	[Column("SlaveFromMaster")]
	public int? SlaveFromMaster { get; set; }

	[Column("BPLId")]
	public int? BplId { get; set; }

	[Column("BPLName"), StringLength(100)]
	public string? BplName { get; set; }

	/// <summary>
	/// LogInfo has no StringLength, so this mapping puts no length limit on it.
	/// </summary>
	[Column("LogInfo")]
	public string? LogInfo { get; set; }

	[Column("UDF5"), StringLength(50)]
	public string? UDF5 { get; set; }

	[Column("UDF6"), StringLength(50)]
	public string? UDF6 { get; set; }

	[Column("UDF7"), StringLength(50)]
	public string? UDF7 { get; set; }

	[Column("UDF8"), StringLength(50)]
	public string? UDF8 { get; set; }

	[Column("UDF9"), StringLength(50)]
	public string? UDF9 { get; set; }

	[Column("UDF10"), StringLength(50)]
	public string? UDF10 { get; set; }

	[Column("UDF11"), StringLength(50)]
	public string? UDF11 { get; set; }

	[Column("UDF12"), StringLength(50)]
	public string? UDF12 { get; set; }

	[Column("UDF13"), StringLength(50)]
	public string? UDF13 { get; set; }

	[Column("UDF14"), StringLength(50)]
	public string? UDF14 { get; set; }

	[Column("UDF15"), StringLength(50)]
	public string? UDF15 { get; set; }

	[Column("PostInBoMDocEntry")]
	public int? PostInBomDocEntry { get; set; }

	/// <summary>
	/// The null! initializer only silences nullable warnings. Each navigation stays null until EF
	/// loads it, through Include or lazy loading, so reading one that was never loaded returns null
	/// even though the type is non-nullable.
	/// </summary>
	public virtual WorkOrderRoutingDB Operation { get; set; } = null!;

	public virtual PersonnelDB Personnel { get; set; } = null!;

	public virtual ResourceDB Resource { get; set; } = null!;

	public virtual WorkOrderDB WorkOrder { get; set; } = null!;

	public virtual WorkOrderPositionDB Position { get; set; } = null!;

	public virtual TimeOperatorDB TimeOperator { get; set; } = null!;
}
