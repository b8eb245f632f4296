/*
 * Maps SAP's OACT chart-of-accounts table as a keyless EF Core entity, so rows can be queried but
 * are never change-tracked or saved through the context, and every property is nullable.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Account;

/// <summary>
/// Read-only projection over SAP's OACT chart of accounts table.
/// </summary>
[Keyless]
[Table("OACT")]
[NoPermissionResource("Read-only GL account name lookup")]
internal class GlAccountDB
{
    /// <summary>
    /// At most 15 characters; with no key declared, this code cannot be used with Find to load a
    /// single account.
    /// </summary>
    [Column("AcctCode")]
    [StringLength(15)]
    public string? AcctCode { get; set; }

    [Column("AcctName")]
    [StringLength(200)]
    public string? AcctName { get; set; }

    [Column("FormatCode")]
    [StringLength(50)]
    public string? FormatCode { get; set; }

    /// <summary>
    /// Segment_0 through Segment_9 are ten separate columns of up to 50 characters each.
    /// </summary>
    [Column("Segment_0")]
    [StringLength(50)]
    public string? Segment0 { get; set; }

    [Column("Segment_1")]
    [StringLength(50)]
    public string? Segment1 { get; set; }

    [Column("Segment_2")]
    [StringLength(50)]
    public string? Segment2 { get; set; }

    [Column("Segment_3")]
    [StringLength(50)]
    public string? Segment3 { get; set; }

    [Column("Segment_4")]
    [StringLength(50)]
    public string? Segment4 { get; set; }

    [Column("Segment_5")]
    [StringLength(50)]
    public string? Segment5 { get; set; }

    [Column("Segment_6")]
    [StringLength(50)]
    public string? Segment6 { get; set; }

    [Column("Segment_7")]
    [StringLength(50)]
    public string? Segment7 { get; set; }

    [Column("Segment_8")]
    [StringLength(50)]
    public string? Segment8 { get; set; }

    [Column("Segment_9")]
    [StringLength(50)]
    public string? Segment9 { get; set; }

    /// <summary>
    /// As bool?, a null value stays distinct from false.
    /// </summary>
    public bool? Postable { get; set; }

    public bool? IsWipAccount { get; set; }
}
