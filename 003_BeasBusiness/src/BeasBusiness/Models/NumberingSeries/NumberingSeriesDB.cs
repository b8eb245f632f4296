/*
 * Maps the NNM1 table to an EF Core entity keyed by the integer Series column and exempted from
 * permission resources. NumberingSeriesDto exposes it with Locked and IsManual as bool.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.NumberingSeries;

[Table("NNM1")]
[PrimaryKey(nameof(Series))]
[NoPermissionResource("Read-only lookup")]
internal class NumberingSeriesDB
{
    [Key]
    [Column("Series")]
    public int Series { get; set; }

    [Column("SeriesName")]
    [StringLength(8)]
    public string? SeriesName { get; set; }

    [Column("ObjectCode")]
    [StringLength(20)]
    public string? ObjectCode { get; set; }

    /// <summary>
    /// Both flags are one-character strings here, so a null or an unexpected character still needs
    /// a bool value when copied to the DTO.
    /// </summary>
    [Column("Locked")]
    [StringLength(1)]
    public string? Locked { get; set; }

    [Column("IsManual")]
    [StringLength(1)]
    public string? IsManual { get; set; }
}
