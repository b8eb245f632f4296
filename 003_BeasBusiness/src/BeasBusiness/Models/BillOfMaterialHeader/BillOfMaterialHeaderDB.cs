/*
 * Entity for the BEAS_STL_HEADER table, with one header row per ItemCode. Besides the key, it
 * holds descriptive fields, routing and version references, release and block state with a name
 * and a date for each, a validity range, an access group, fifteen free text slots, and creation
 * and change stamps. Every column except ItemCode is nullable, so a new header needs only its item
 * code.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BillOfMaterialHeader;

[PermissionResource("bill-of-materials", Category = "Master Data", Module = "BOM & Routing")]
[Auditable("BillOfMaterialHeader", Category = "Inventory")]
[Table("BEAS_STL_HEADER")]
[PrimaryKey(nameof(ItemCode))]
internal class BillOfMaterialHeaderDB {

    /// <summary>
    /// ItemCode allows up to 60 characters here, while the DTO declares only a minimum length of
    /// one.
    /// </summary>
    [Key]
    [Column("ItemCode")]
    [StringLength(60)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// Typ and Status are free strings of up to 20 characters, and this class declares no list of
    /// allowed values for them.
    /// </summary>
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
    /// RoutingId, Version and RevisionLevel are stored as strings, so "10" and "9" compare as text:
    /// ordinally, "10" sorts before "9".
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
    /// Release, CanModify and Block are nullable ints rather than bools, so null, zero and any
    /// other value are all distinct in the database.
    /// </summary>
    [Column("Release")]
    public int? Release { get; set; }

    [Column("CanModify")]
    public int? CanModify { get; set; }

    [Column("ReleasePersName")]
    [StringLength(50)]
    public string? ReleasePersName { get; set; }

    [Column("ReleaseStationId")]
    [StringLength(20)]
    public string? ReleaseStationId { get; set; }

    [Column("ReleaseDate")]
    public DateTime? ReleaseDate { get; set; }

    /// <summary>
    /// DateFrom and DateTo are independent nullable columns, and nothing in this class requires
    /// DateFrom to come before DateTo.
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
    /// UDF1 to UDF4 hold up to 50 characters and UDF5 to UDF15 up to 100, so a 60-character value
    /// fits UDF5 but not UDF4.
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
    /// These four stamp columns are plain settable properties, and this class assigns none of them
    /// itself.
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
