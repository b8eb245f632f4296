using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Tool.ToolComponent;
using BeasBusiness.Models.Tool.ToolCostChange;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Tool;

// Tool master: BEAS_WKZ, keyed by WKZ_ID (tool identifier, max 20 chars).
[PermissionResource("tools", Category = "Master Data", Module = "Resources")]
[Auditable("Tool", Category = "MasterData")]
[Table("BEAS_WKZ")]
[PrimaryKey(nameof(Code))]
internal class ToolDB
{
  // Core table: BEAS_WKZ.WKZ_ID (key).
  [Key]
  [Column("WKZ_ID")]
  [StringLength(20)]
  public required string Code { get; set; } // WKZ_ID - tool key/name.

  // The human-readable entity name (BEZ).
  [Column("BEZ")]
  [StringLength(255)]
  public string? Description { get; set; } // BEZ.

  /// <summary>
  /// Only "W" and "H" pass ToolDomain.Validate; the length limit of 1 admits a single character.
  /// </summary>
  [Column("WKZTYP_ID")]
  [StringLength(1)]
  public string?
    ToolTypeId { get; set; } // WKZTYP_ID - W=tool, H=utility.

  // Core column: BEAS_WKZ.ItemCode.
  [Column("ItemCode")]
  [StringLength(50)]
  public string? ItemCode { get; set; } // ItemCode

  // Core column: BEAS_WKZ.ZNR.
  [Column("ZNR")]
  [StringLength(50)]
  public string? DrawingNumber { get; set; } // ZNR - drawing number.

  // Core column: BEAS_WKZ.ART.
  [Column("ART")]
  [StringLength(100)]
  public string? Kind { get; set; } // ART - kind.

  // Core column: BEAS_WKZ.CardCode.
  [Column("CardCode")]
  [StringLength(20)]
  public string? CardCode { get; set; } // CardCode.

  // Core column: BEAS_WKZ.Project.
  [Column("Project")]
  [StringLength(20)]
  public string? Project { get; set; } // Project.

  // Core column: BEAS_WKZ.LAGO_ID.
  [Column("LAGO_ID")]
  [StringLength(20)]
  public string? Warehouse { get; set; } // LAGO_ID - warehouse.

  // Core column: BEAS_WKZ.LPLATZ_ID.
  [Column("LPLATZ_ID")]
  [StringLength(228)]
  public string? BinLocation { get; set; } // LPLATZ_ID - bin location.

  // Core column: BEAS_WKZ.MENGE.
  [Column("MENGE")] public int? Quantity { get; set; } // MENGE - quantity.

  // Core column: BEAS_WKZ.BEMERKUNG.
  [Column("BEMERKUNG")] public string? Remarks { get; set; } // BEMERKUNG - remarks.

  // Core column: BEAS_WKZ.AKTIV.
  [Column("AKTIV")]
  [ZeroOneFlag(1)]
  public int? Active { get; set; }

  // Core column: BEAS_WKZ.GESPERRT.
  [Column("GESPERRT")]
  [ZeroOneFlag(0)]
  public int? Blocked { get; set; }

  // Core column: BEAS_WKZ.GESPERRT_BIS.
  [Column("GESPERRT_BIS")] public DateTime? BlockedUntil { get; set; } // GESPERRT_BIS - blocked until.

  // Core column: BEAS_WKZ.GESPERRT_GRUND.
  [Column("GESPERRT_GRUND")]
  [StringLength(255)]
  public string? BlockedReason { get; set; } // GESPERRT_GRUND.

  // Core column: BEAS_WKZ.DATUM.
  [Column("DATUM")] public DateTime? PurchaseDate { get; set; } // DATUM - date of purchase.

  // Core column: BEAS_WKZ.LIEF_ID.
  [Column("LIEF_ID")]
  [StringLength(20)]
  public string? VendorCode { get; set; } // LIEF_ID - vendor.

  // Core column: BEAS_WKZ.FERTIGER.
  [Column("FERTIGER")]
  [StringLength(50)]
  public string? Manufacturer { get; set; } // FERTIGER - manufacturer.

  // Core column: BEAS_WKZ.KST.
  [Column("KST")]
  [Precision(19, 6)]
  public decimal? AcquisitionCost { get; set; } // KST - acquisition (purchase) cost.

  // Core column: BEAS_WKZ.KOSTENJE.
  [Column("KOSTENJE")]
  public int? CostPer { get; set; } // KOSTENJE - cost entered 0=quantity,1=time.

  // Core column: BEAS_WKZ.BETRIEBSDAUER.
  [Column("BETRIEBSDAUER")] [Precision(19, 6)] public decimal? OperatingDuration { get; set; } // BETRIEBSDAUER - operating duration.

  // Core column: BEAS_WKZ.BETRIEBSZEIT.
  [Column("BETRIEBSZEIT")] [Precision(19, 6)] public decimal? OperatingTime { get; set; } // BETRIEBSZEIT - operating time.

  // Core column: BEAS_WKZ.INSTKST.
  [Column("INSTKST")] [Precision(19, 6)] public decimal? MaintenanceCost { get; set; } // INSTKST - maintenance costs.

  // Core column: BEAS_WKZ.INSTKSTJE.
  [Column("INSTKSTJE")]
  public int? MaintenanceCostPer
  {
    // Stored as an integer code; ToolDomain.Validate checks no range for this column.
    get;
    set;
  } // INSTKSTJE - maintenance cost per.

  // Core column: BEAS_WKZ.ZEITKSTZEITJE.
  [Column("ZEITKSTZEITJE")]
  public int? TimeCostTimePer
  {
    // ToolDomain.Validate accepts only null, 1 or 60 here.
    get;
    set;
  } // ZEITKSTZEITJE - costs per 1=minute,60=hour.

  // Core column: BEAS_WKZ.ZEITKSTGK.
  [Column("ZEITKSTGK")] [Precision(19, 6)] public decimal? TimeCostGk { get; set; } // ZEITKSTGK - general & administration surcharge (%).

  // Core column: BEAS_WKZ.ZEITKSTVK.
  [Column("ZEITKSTVK")] [Precision(19, 6)] public decimal? TimeCostVk { get; set; } // ZEITKSTVK - distribution surcharge (%).

  // Core column: BEAS_WKZ.KTIMETYPE_ID.
  [Column("KTIMETYPE_ID")]
  [StringLength(20)]
  public string?
    KTimeTypeId
  { get; set; } // KTIMETYPE_ID.

  // Core column: BEAS_WKZ.WTIMETYPE_ID.
  [Column("WTIMETYPE_ID")]
  [StringLength(20)]
  public string?
    WTimeTypeId
  { get; set; } // WTIMETYPE_ID.

  // Core column: BEAS_WKZ.KAUFBEMERKUNG.
  [Column("KAUFBEMERKUNG")]
  public string? PurchaseRemarks { get; set; } // KAUFBEMERKUNG - purchase remarks.

  // Core column: BEAS_WKZ.NUTZEN.
  [Column("NUTZEN")] [Precision(19, 6)] public decimal? Yield { get; set; } // NUTZEN - yield.

  // Core column: BEAS_WKZ.APSVIEW.
  [Column("APSVIEW")]
  public int?
    ApsView
  { get; set; } // APSVIEW.

  // Core column: BEAS_WKZ.KAPAPLANUNG.
  [Column("KAPAPLANUNG")]
  public int? CapacityPlanning { get; set; } // KAPAPLANUNG - capacity planning.

  // Core column: BEAS_WKZ.KAPACHECKLIMIT.
  [Column("KAPACHECKLIMIT")]
  [StringLength(1)]
  public string? CapacityCheckLimit { get; set; } // KAPACHECKLIMIT - core 'Y'/'N'.

  // Core column: BEAS_WKZ.BESTIMMT_ZEIT.
  [Column("BESTIMMT_ZEIT")] public int? DeterminedTime { get; set; } // BESTIMMT_ZEIT - determined time.

  // Core column: BEAS_WKZ.CHOOSEABLE.
  [Column("CHOOSEABLE")]
  [ZeroOneFlag(0)]
  public int? Chooseable { get; set; }

  // Core column: BEAS_WKZ.BILD1.
  [Column("BILD1")]
  [StringLength(255)]
  public string?
    Image1
  { get; set; } // BILD1 - picture.

  // Core column: BEAS_WKZ.BILD2.
  [Column("BILD2")]
  [StringLength(255)]
  public string?
    Image2
  { get; set; } // BILD2 - picture.

  // Core column: BEAS_WKZ.BILD3.
  [Column("BILD3")]
  [StringLength(255)]
  public string?
    Image3
  { get; set; } // BILD3 - picture.

  // Core column: BEAS_WKZ.ZUSTAND.
  [Column("ZUSTAND")]
  [StringLength(20)]
  public string? Status { get; set; } // ZUSTAND - tool status.

  // Core column: BEAS_WKZ.WARTUNG_INFO.
  [Column("WARTUNG_INFO")]
  [StringLength(100)]
  public string? MaintenanceInfo { get; set; } // WARTUNG_INFO - maintenance info.

  // Core column: BEAS_WKZ.ZAEHLERSTAND.
  [Column("ZAEHLERSTAND")] public DateTime? CounterReading { get; set; } // ZAEHLERSTAND - counter reading.

  // Core column: BEAS_WKZ.ZAEHLER_VOM.
  [Column("ZAEHLER_VOM")] public DateTime? CounterReadingDate { get; set; } // ZAEHLER_VOM - date of counter reading.

  // Core column: BEAS_WKZ.DOCUMENTS.
  [Column("DOCUMENTS")]
  public string? Documents { get; set; } // DOCUMENTS - document links.

  // Core column: BEAS_WKZ.UDF1.
  [Column("UDF1")]
  [StringLength(100)]
  public string?
    UDF1
  { get; set; } // UDF1 - user-defined field.

  // Core column: BEAS_WKZ.UDF2.
  [Column("UDF2")]
  [StringLength(100)]
  public string?
    UDF2
  { get; set; } // UDF2 - user-defined field.

  // Core column: BEAS_WKZ.UDF3.
  [Column("UDF3")]
  [StringLength(100)]
  public string?
    UDF3
  { get; set; } // UDF3 - user-defined field.

  // Core column: BEAS_WKZ.UDF4.
  [Column("UDF4")]
  [StringLength(100)]
  public string?
    UDF4
  { get; set; } // UDF4 - user-defined field.

  // Core column: BEAS_WKZ.ERFTSTAMP.
  [Column("ERFTSTAMP")]
  public DateTime?
    CreatedTimestamp
  {
    // Audit columns are plain nullable values; nothing in this class fills them.
    get;
    set;
  } // ERFTSTAMP - creation timestamp.

  // Core column: BEAS_WKZ.ERFUSER.
  [Column("ERFUSER")]
  [StringLength(25)]
  public string?
    CreatedUser
  { get; set; } // ERFUSER - creation user.

  // Core column: BEAS_WKZ.ANDTSTAMP.
  [Column("ANDTSTAMP")] public DateTime? ModifiedTimestamp { get; set; } // ANDTSTAMP - modification timestamp.

  // Core column: BEAS_WKZ.ANDUSER.
  [Column("ANDUSER")]
  [StringLength(25)]
  public string? ModifiedUser { get; set; } // ANDUSER - modification user.
}
