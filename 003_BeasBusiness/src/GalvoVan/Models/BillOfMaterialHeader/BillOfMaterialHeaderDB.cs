/*
 * Maps the BEAS_STL_HEADER table with one header row per ItemCode. Each row holds descriptive
 * text, a routing reference, version and revision, release and block state, validity dates,
 * fifteen user-defined text fields and creation and change stamps. The entity is internal.
 * BillOfMaterialHeaderDto mirrors every property here with the same names and types for use
 * outside the assembly.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BillOfMaterialHeader;

/// <summary>
/// One header per ItemCode; unlike the BEAS bin tables, this one is audited and
/// permission-checked as 'bill-of-materials'.
/// </summary>
[Table("BEAS_STL_HEADER")]
[Auditable("BillOfMaterialHeader", Category = "Inventory")]
[PrimaryKey(nameof(ItemCode))]
[BeasBusiness.Models.Permission.PermissionResource("bill-of-materials", Category = "Inventory", Module = "BOM & Routing")]
internal class BillOfMaterialHeaderDB
{
 /// <summary>
 /// The key allows 60 characters but ForItemCode allows only 50, so an ItemCode of 51 to 60
 /// characters cannot be stored in ForItemCode. BeasBinLocationItemDB.ItemCode also stops at 50.
 /// </summary>
 [Key]
 [Column("ItemCode")]
 [StringLength(60)]
 public required string ItemCode { get; set; }

 [Column("TYP")]
 [StringLength(20)]
 public string? Typ { get; set; }

 [Column("DESCRIPTION")]
 [StringLength(255)]
 public string? Description { get; set; }

 [Column("ForItemCode")]
 [StringLength(50)]
 public string? ForItemCode { get; set; }

 [Column("MatchCode")]
 [StringLength(50)]
 public string? MatchCode { get; set; }

 [Column("Remarks")]
 [StringLength(255)]
 public string? Remarks { get; set; }

 [Column("COLORID")]
 public int? ColorId { get; set; }

 [Column("BITMAPNAME")]
 [StringLength(50)]
 public string? BitmapName { get; set; }

 [Column("ZNR")]
 [StringLength(50)]
 public string? Znr { get; set; }

 /// <summary>
 /// RoutingId is a plain 50-character text value; this class declares no navigation property to a
 /// routing entity.
 /// </summary>
 [Column("RoutingId")]
 [StringLength(50)]
 public string? RoutingId { get; set; }

 [Column("Version")]
 [StringLength(20)]
 public string? Version { get; set; }

 [Column("RevisionLevel")]
 [StringLength(30)]
 public string? RevisionLevel { get; set; }

 [Column("Status")]
 [StringLength(20)]
 public string? Status { get; set; }

 /// <summary>
 /// Release, CanModify and Block are nullable integers, so a row can hold null as a state distinct
 /// from 0.
 /// </summary>
 [Column("Release")]
 public int? Release { get; set; }

 [Column("CanModify")]
 public int? CanModify { get; set; }

 [Column("ReleasePersName")]
 [StringLength(50)]
 public string? ReleasePersName { get; set; }

 /// <summary>
 /// ReleaseStationId allows 20 characters whereas BeasSysStationDB.StationId allows 100, so a
 /// station id longer than 20 characters cannot be recorded as the releasing station.
 /// </summary>
 [Column("ReleaseStationId")]
 [StringLength(20)]
 public string? ReleaseStationId { get; set; }

 [Column("ReleaseDate")]
 public DateTime? ReleaseDate { get; set; }

 /// <summary>
 /// DateFrom and DateTo are both nullable and independent in this mapping; nothing here relates one
 /// to the other.
 /// </summary>
 [Column("DateFrom")]
 public DateTime? DateFrom { get; set; }

 [Column("DateTo")]
 public DateTime? DateTo { get; set; }

 [Column("Block")]
 public int? Block { get; set; }

 [Column("BlockReason")]
 [StringLength(50)]
 public string? BlockReason { get; set; }

 [Column("BlockName")]
 [StringLength(50)]
 public string? BlockName { get; set; }

 [Column("BlockDate")]
 public DateTime? BlockDate { get; set; }

 [Column("AccessGroup")]
 [StringLength(20)]
 public string? AccessGroup { get; set; }

 /// <summary>
 /// UDF1 to UDF4 are limited to 50 characters and UDF5 to UDF15 to 100. For example, 80 characters
 /// of text fit UDF5 but not UDF1.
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
 [StringLength(100)]
 public string? UDF5 { get; set; }

 [Column("UDF6")]
 [StringLength(100)]
 public string? UDF6 { get; set; }

 [Column("UDF7")]
 [StringLength(100)]
 public string? UDF7 { get; set; }

 [Column("UDF8")]
 [StringLength(100)]
 public string? UDF8 { get; set; }

 [Column("UDF9")]
 [StringLength(100)]
 public string? UDF9 { get; set; }

 [Column("UDF10")]
 [StringLength(100)]
 public string? UDF10 { get; set; }

 [Column("UDF11")]
 [StringLength(100)]
 public string? UDF11 { get; set; }

 [Column("UDF12")]
 [StringLength(100)]
 public string? UDF12 { get; set; }

 [Column("UDF13")]
 [StringLength(100)]
 public string? UDF13 { get; set; }

 [Column("UDF14")]
 [StringLength(100)]
 public string? UDF14 { get; set; }

 [Column("UDF15")]
 [StringLength(100)]
 public string? UDF15 { get; set; }

 /// <summary>
 /// Every creation and change stamp is nullable, and both user columns are limited to 25
 /// characters.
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
