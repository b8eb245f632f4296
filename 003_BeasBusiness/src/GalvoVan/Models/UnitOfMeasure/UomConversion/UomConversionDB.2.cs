/*
 * Maps the unit conversion table, where a row states a formula for converting from one unit code
 * to another under a given conversion type, and is audited under "UomConversion".
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.UnitOfMeasure.UomConversion
{
  [Table("BEAS_ME_UMR")]
  [PrimaryKey(nameof(FromUomCode), nameof(ToUomCode), nameof(ConversionType))]
  [Auditable("UomConversion", Category = "MasterData")]
  [NoPermissionResource("Covered by 'units-of-measure'")]
  internal class UomConversionDB
  {
    // Keys
    [Key]
    [Column("ME1_ID"), StringLength(20)]
    public required string FromUomCode { get; set; }

    /// <summary>
    /// ToUomCode has no navigation property, unlike FromUomCode, so reaching the target unit needs
    /// an explicit lookup by code.
    /// </summary>
    [Key]
    [Column("ME2_ID"), StringLength(20)]
    public required string ToUomCode { get; set; }

    /// <summary>
    /// ConversionType is part of the three-column key, so the same from/to pair can hold several
    /// rows, one per single-character type.
    /// </summary>
    [Key]
    [Column("U_form"), StringLength(1)]
    public required string ConversionType { get; set; }

    // Attributes
    [Column("UMRFORMEL"), StringLength(200)]
    public string? Formula { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER"), StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER"), StringLength(25)]
    public string? ModifiedUser { get; set; }

    // Navigation
    [ForeignKey(nameof(FromUomCode))]
    internal virtual UnitOfMeasureBeasDB FromUom { get; set; }
  }
}
