using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.NumberingSeries;

/// <summary>
/// Number-series catalog — SAP table NNM1 ("Number Ranges").
/// Tiny lookup table (one row per numbering series a document type can be assigned,
/// plus any custom series). No creator/modified columns.
/// </summary>
[NoPermissionResource("Read-only lookup")]
[Table("NNM1")]
[PrimaryKey(nameof(Series))]
internal class NumberingSeriesDB
{
    /// <summary>Series ID (number).</summary>
    [Key]
    [Column("Series")]
    public int Series { get; set; }

    /// <summary>Series name.</summary>
    [Column("SeriesName")]
    [StringLength(8)]
    public string? SeriesName { get; set; }

    /// <summary>Object the series belongs to.</summary>
    [Column("ObjectCode")]
    [StringLength(20)]
    public string? ObjectCode { get; set; }

    /// <summary>Whether the series is locked; 'Y' or 'N'.</summary>
    [Column("Locked")]
    [StringLength(1)]
    public string? Locked { get; set; }

    /// <summary>Whether the series is manual; 'Y'/'N'.</summary>
    [Column("IsManual")]
    [StringLength(1)]
    public string? IsManual { get; set; }
}
