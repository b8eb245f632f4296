/*
 * Maps one row of table BEAS_REASONFORSCRAP to an Entity Framework Core entity keyed by the string
 * ScrapId. Attributes set each column name, length limit and nullability. The class is internal,
 * and ReasonForScrapDto in the next file repeats its properties under the same names for code
 * outside the assembly. PermissionResource registers the resource as read-only and Auditable tags
 * it as "ReasonForScrap"; the code that reads those attributes decides what they do.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ReasonForScrap;

/// <summary>
/// Entity mapped to BEAS_REASONFORSCRAP.
/// </summary>
[PermissionResource("reason-for-scraps", Category = "Production", Module = "Master Data", ReadOnly = true)]
[Table("BEAS_REASONFORSCRAP")]
[PrimaryKey(nameof(ScrapId))]
[Auditable("ReasonForScrap", Category = "Production")]
internal class ReasonForScrapDB
{
    /// <summary>
    /// The key is declared both here and by PrimaryKey on the class, and both name the same single
    /// column, so they must change together.
    /// </summary>
    [Key]
    [Column("SCRAP_ID")]
    [StringLength(30)]
    public required string ScrapId { get; set; }

    [Column("SCRAPDESCRIPTION")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>
    /// Active, LockDescription, CheckQuantity and Color are nullable ints rather than bools, so an
    /// empty column stays null instead of turning into false or zero.
    /// </summary>
    [Column("AKTIV")]
    public int? Active { get; set; }

    [Column("LockDescription")]
    public int? LockDescription { get; set; }

    [Column("CheckQuantity")]
    public int? CheckQuantity { get; set; }

    /// <summary>
    /// The three filter columns are free strings of up to 255 characters each; this class places no
    /// rule on their content.
    /// </summary>
    [Column("FilterFtTyp")]
    [StringLength(255)]
    public string? FilterProductionType { get; set; }

    [Column("FilterAplatz_id")]
    [StringLength(255)]
    public string? FilterResourceId { get; set; }

    [Column("FilterPers_id")]
    [StringLength(255)]
    public string? FilterPersonId { get; set; }

    [Column("BITMAPNAME")]
    [StringLength(50)]
    public string? BitmapName { get; set; }

    [Column("Color")]
    public int? Color { get; set; }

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
