/*
 * Maps the keyless BEAS_WHSBINJOURNAL table so bin stock movements can be read through EF Core.
 * With no key, EF Core can query these rows but cannot track or save them. Every property is
 * nullable, so rows with missing values still load.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BinLocation;

/// <summary>
/// One bin stock movement (BEAS_WHSBINJOURNAL): a quantity moved at a bin (BINCODE). The table
/// has no key.
/// </summary>
[Table("BEAS_WHSBINJOURNAL")]
[Keyless]
[NotAuditable("Read-only BEAS bin movement journal; written by the BEAS backend, not this service")]
[NoPermissionResource("Covered by 'warehouses'")]
internal class BeasBinJournalDB
{
    /// <summary>
    /// TransNum, TransLine and Instance are plain nullable ints, and since no key is declared,
    /// nothing here makes any combination of them unique.
    /// </summary>
    [Column("TransNum")]
    public int? TransNum { get; set; }

    [Column("TransLine")]
    public int? TransLine { get; set; }

    [Column("Instance")]
    public int? Instance { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    [Column("BINCODE")]
    [StringLength(228)]
    public string? BinCode { get; set; }

    /// <summary>
    /// Holds the raw IN0OUT1 integer; no mapping to a direction happens here, so callers read the
    /// value themselves.
    /// </summary>
    [Column("IN0OUT1")]
    public int? InOrOut { get; set; }

    [Column("BatchNum")]
    [StringLength(36)]
    public string? BatchNumber { get; set; }

    /// <summary>
    /// Mapped with 19 significant digits, 6 of them after the decimal point.
    /// </summary>
    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }

    [Column("CreateDate")]
    public DateTime? CreateDate { get; set; }

    [Column("STATION_ID")]
    [StringLength(20)]
    public string? StationId { get; set; }

    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersonnelId { get; set; }

    [Column("BEAS_VERSION")]
    [StringLength(20)]
    public string? BeasVersion { get; set; }
}
