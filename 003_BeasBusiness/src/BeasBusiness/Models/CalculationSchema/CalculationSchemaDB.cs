/*
 * Maps the BEAS_PK_SCHEMA table to an editable entity keyed by a code of up to 20 characters. It
 * is marked auditable and registered as calculation-schemas without ReadOnly. Option columns are
 * stored as nullable ints, while CalculationSchemaDomain and CalculationSchemaDto expose them as
 * bools, so any mapping between them must decide how null and nonzero values become true or false.
 * The created and modified stamp and user columns are absent from the domain class; only the DTO
 * carries them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.CalculationSchema;

[Auditable("CalculationSchema", Category = "Calculation")]
[PermissionResource("calculation-schemas", Category = "Master Data", Module = "Precalculation")]
[Table("BEAS_PK_SCHEMA")]
[PrimaryKey(nameof(Code))]
internal class CalculationSchemaDB
{
    [Key]
    [Column("SCHEMA_ID")]
    [StringLength(20)]
    public required string Code { get; set; }

    [Column("BEZ")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>
    /// Info has no StringLength, so no length limit is set here, and
    /// CalculationSchemaDomain.Validate does not check it either.
    /// </summary>
    [Column("INFO")]
    public string? Info { get; set; }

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

    [Column("CALCSUBASSEMBLY")]
    public int? CalculateSubassembly { get; set; }

    [Column("SCHEMA_BY_SUBASSEMBLY")]
    public int? SchemaBySubassembly { get; set; }

    [Column("LOCKCHANGE")]
    public int? LockChange { get; set; }

    [Column("DISABLESCHEMAVIEW")]
    public int? DisableSchemaView { get; set; }

    [Column("CALCULATEAUTOMATIC")]
    public int? CalculateAutomatic { get; set; }

    [Column("NOBESTOFFERS")]
    public int? NoBestOffers { get; set; }

    [Column("ActualPrice")]
    public int? UseActualPrice { get; set; }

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
