/*
 * Maps one calculation schema row to an Entity Framework Core entity keyed by the string Code.
 * Column attributes tie English property names to the table's own column names, so the attribute
 * strings, not the property names, must match the database exactly. The row holds settings flags
 * stored as nullable ints, then 25 numbered user-formula slots of three columns each, then a
 * creation and modification stamp pair. Class-level attributes tag the type with the permission
 * resource name "calculation-schemas" under Calculation/Precalculation and with the audit name
 * "CalculationSchema".
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Microsoft.EntityFrameworkCore;

using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.CalculationSchema;

/// <summary>
/// Database model for a calculation schema. Maps to table <c>BEAS_PK_SCHEMA</c>.
/// </summary>
[PermissionResource("calculation-schemas", Category = "Calculation", Module = "Precalculation")]
[Table("BEAS_PK_SCHEMA")]
[PrimaryKey(nameof(Code))]
[Auditable("CalculationSchema", Category = "Calculation")]
internal class CalculationSchemaDB
{
    /// <summary>
    /// This is the primary key, declared twice: by [Key] and by the class-level PrimaryKey on
    /// nameof(Code). Because it is required, every construction must set it, and StringLength
    /// limits it to 20 characters.
    /// </summary>
    [Key]
    [Column("SCHEMA_ID")]
    [StringLength(20)]
    public required string Code { get; set; }
    
    /// <summary>
    /// Optional text of up to 255 characters, read from the BEZ column.
    /// </summary>
    [Column("BEZ")]
    [StringLength(255)]
    public string? Description { get; set; }
    
    /// <summary>
    /// Carries no StringLength, so unlike the neighbouring text columns it has no length limit
    /// declared here.
    /// </summary>
    [Column("INFO")]
    public string? Info { get; set; }

    /// <summary>
    /// UDF1 through UDF4 share the same shape: each is optional, limited to 50 characters, and has
    /// a column name equal to its property name.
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

    /// <summary>
    /// This and the following flag columns are nullable ints rather than bools, so null stays
    /// distinct from 0; which nonzero values count as set is not decided in this class.
    /// </summary>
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

    /// <summary>
    /// This is the only flag whose property name differs from its column: the property is
    /// UseActualPrice but the database column is ActualPrice. The Column string, not the property
    /// name, must be kept in step with the table.
    /// </summary>
    [Column("ActualPrice")]
    public int? UseActualPrice { get; set; }

    /// <summary>
    /// This is the first of 25 user-formula slots. Each slot N is three columns: USERFORMELNTEXT
    /// (up to 255 characters), USERFORMELNBUCHNR_ID mapped to UserFormulaNObjectId, and
    /// USERFORMELNVALUE, all nullable.
    /// </summary>
    [Column("USERFORMEL1TEXT")]
    [StringLength(255)]
    public string? UserFormula1Text { get; set; }

    /// <summary>
    /// Exposed as ObjectId although the column ends in BUCHNR_ID. Adding a slot means copying all
    /// three columns, changing the slot number in both the property name and the column string.
    /// </summary>
    [Column("USERFORMEL1BUCHNR_ID")]
    public int? UserFormula1ObjectId { get; set; }

    /// <summary>
    /// Stored as int?, so the slot's value is either a whole number or null.
    /// </summary>
    [Column("USERFORMEL1VALUE")]
    public int? UserFormula1Value { get; set; }

    [Column("USERFORMEL2TEXT")]
    [StringLength(255)]
    public string? UserFormula2Text { get; set; }

    [Column("USERFORMEL2BUCHNR_ID")]
    public int? UserFormula2ObjectId { get; set; }

    [Column("USERFORMEL2VALUE")]
    public int? UserFormula2Value { get; set; }

    [Column("USERFORMEL3TEXT")]
    [StringLength(255)]
    public string? UserFormula3Text { get; set; }

    [Column("USERFORMEL3BUCHNR_ID")]
    public int? UserFormula3ObjectId { get; set; }

    [Column("USERFORMEL3VALUE")]
    public int? UserFormula3Value { get; set; }

    [Column("USERFORMEL4TEXT")]
    [StringLength(255)]
    public string? UserFormula4Text { get; set; }

    [Column("USERFORMEL4BUCHNR_ID")]
    public int? UserFormula4ObjectId { get; set; }

    [Column("USERFORMEL4VALUE")]
    public int? UserFormula4Value { get; set; }

    [Column("USERFORMEL5TEXT")]
    [StringLength(255)]
    public string? UserFormula5Text { get; set; }

    [Column("USERFORMEL5BUCHNR_ID")]
    public int? UserFormula5ObjectId { get; set; }

    [Column("USERFORMEL5VALUE")]
    public int? UserFormula5Value { get; set; }

    [Column("USERFORMEL6TEXT")]
    [StringLength(255)]
    public string? UserFormula6Text { get; set; }

    [Column("USERFORMEL6BUCHNR_ID")]
    public int? UserFormula6ObjectId { get; set; }

    [Column("USERFORMEL6VALUE")]
    public int? UserFormula6Value { get; set; }

    [Column("USERFORMEL7TEXT")]
    [StringLength(255)]
    public string? UserFormula7Text { get; set; }

    [Column("USERFORMEL7BUCHNR_ID")]
    public int? UserFormula7ObjectId { get; set; }

    [Column("USERFORMEL7VALUE")]
    public int? UserFormula7Value { get; set; }

    [Column("USERFORMEL8TEXT")]
    [StringLength(255)]
    public string? UserFormula8Text { get; set; }

    [Column("USERFORMEL8BUCHNR_ID")]
    public int? UserFormula8ObjectId { get; set; }

    [Column("USERFORMEL8VALUE")]
    public int? UserFormula8Value { get; set; }

    [Column("USERFORMEL9TEXT")]
    [StringLength(255)]
    public string? UserFormula9Text { get; set; }

    [Column("USERFORMEL9BUCHNR_ID")]
    public int? UserFormula9ObjectId { get; set; }

    [Column("USERFORMEL9VALUE")]
    public int? UserFormula9Value { get; set; }

    /// <summary>
    /// From slot 10 on, the slot number has two digits, as in USERFORMEL10TEXT; the pattern is
    /// otherwise unchanged.
    /// </summary>
    [Column("USERFORMEL10TEXT")]
    [StringLength(255)]
    public string? UserFormula10Text { get; set; }

    [Column("USERFORMEL10BUCHNR_ID")]
    public int? UserFormula10ObjectId { get; set; }

    [Column("USERFORMEL10VALUE")]
    public int? UserFormula10Value { get; set; }

    [Column("USERFORMEL11TEXT")]
    [StringLength(255)]
    public string? UserFormula11Text { get; set; }

    [Column("USERFORMEL11BUCHNR_ID")]
    public int? UserFormula11ObjectId { get; set; }

    [Column("USERFORMEL11VALUE")]
    public int? UserFormula11Value { get; set; }

    [Column("USERFORMEL12TEXT")]
    [StringLength(255)]
    public string? UserFormula12Text { get; set; }

    [Column("USERFORMEL12BUCHNR_ID")]
    public int? UserFormula12ObjectId { get; set; }

    [Column("USERFORMEL12VALUE")]
    public int? UserFormula12Value { get; set; }

    [Column("USERFORMEL13TEXT")]
    [StringLength(255)]
    public string? UserFormula13Text { get; set; }

    [Column("USERFORMEL13BUCHNR_ID")]
    public int? UserFormula13ObjectId { get; set; }

    [Column("USERFORMEL13VALUE")]
    public int? UserFormula13Value { get; set; }

    [Column("USERFORMEL14TEXT")]
    [StringLength(255)]
    public string? UserFormula14Text { get; set; }

    [Column("USERFORMEL14BUCHNR_ID")]
    public int? UserFormula14ObjectId { get; set; }

    [Column("USERFORMEL14VALUE")]
    public int? UserFormula14Value { get; set; }

    /// <summary>
    /// Slot 15, like every slot, keeps all three parts optional, so any of them can be null
    /// independently of the others.
    /// </summary>
    [Column("USERFORMEL15TEXT")]
    [StringLength(255)]
    public string? UserFormula15Text { get; set; }

    [Column("USERFORMEL15BUCHNR_ID")]
    public int? UserFormula15ObjectId { get; set; }

    [Column("USERFORMEL15VALUE")]
    public int? UserFormula15Value { get; set; }

    [Column("USERFORMEL16TEXT")]
    [StringLength(255)]
    public string? UserFormula16Text { get; set; }

    [Column("USERFORMEL16BUCHNR_ID")]
    public int? UserFormula16ObjectId { get; set; }

    [Column("USERFORMEL16VALUE")]
    public int? UserFormula16Value { get; set; }

    [Column("USERFORMEL17TEXT")]
    [StringLength(255)]
    public string? UserFormula17Text { get; set; }

    [Column("USERFORMEL17BUCHNR_ID")]
    public int? UserFormula17ObjectId { get; set; }

    [Column("USERFORMEL17VALUE")]
    public int? UserFormula17Value { get; set; }

    [Column("USERFORMEL18TEXT")]
    [StringLength(255)]
    public string? UserFormula18Text { get; set; }

    [Column("USERFORMEL18BUCHNR_ID")]
    public int? UserFormula18ObjectId { get; set; }

    [Column("USERFORMEL18VALUE")]
    public int? UserFormula18Value { get; set; }

    [Column("USERFORMEL19TEXT")]
    [StringLength(255)]
    public string? UserFormula19Text { get; set; }

    [Column("USERFORMEL19BUCHNR_ID")]
    public int? UserFormula19ObjectId { get; set; }

    [Column("USERFORMEL19VALUE")]
    public int? UserFormula19Value { get; set; }

    /// <summary>
    /// Slot 20 repeats the same text, object id and value triplet.
    /// </summary>
    [Column("USERFORMEL20TEXT")]
    [StringLength(255)]
    public string? UserFormula20Text { get; set; }

    [Column("USERFORMEL20BUCHNR_ID")]
    public int? UserFormula20ObjectId { get; set; }

    [Column("USERFORMEL20VALUE")]
    public int? UserFormula20Value { get; set; }

    [Column("USERFORMEL21TEXT")]
    [StringLength(255)]
    public string? UserFormula21Text { get; set; }

    [Column("USERFORMEL21BUCHNR_ID")]
    public int? UserFormula21ObjectId { get; set; }

    [Column("USERFORMEL21VALUE")]
    public int? UserFormula21Value { get; set; }

    [Column("USERFORMEL22TEXT")]
    [StringLength(255)]
    public string? UserFormula22Text { get; set; }

    [Column("USERFORMEL22BUCHNR_ID")]
    public int? UserFormula22ObjectId { get; set; }

    [Column("USERFORMEL22VALUE")]
    public int? UserFormula22Value { get; set; }

    [Column("USERFORMEL23TEXT")]
    [StringLength(255)]
    public string? UserFormula23Text { get; set; }

    [Column("USERFORMEL23BUCHNR_ID")]
    public int? UserFormula23ObjectId { get; set; }

    [Column("USERFORMEL23VALUE")]
    public int? UserFormula23Value { get; set; }

    [Column("USERFORMEL24TEXT")]
    [StringLength(255)]
    public string? UserFormula24Text { get; set; }

    [Column("USERFORMEL24BUCHNR_ID")]
    public int? UserFormula24ObjectId { get; set; }

    [Column("USERFORMEL24VALUE")]
    public int? UserFormula24Value { get; set; }

    /// <summary>
    /// Slot 25 is the last. The entity has no column for a 26th formula, so more slots would need
    /// new properties mapped here.
    /// </summary>
    [Column("USERFORMEL25TEXT")]
    [StringLength(255)]
    public string? UserFormula25Text { get; set; }

    [Column("USERFORMEL25BUCHNR_ID")]
    public int? UserFormula25ObjectId { get; set; }

    [Column("USERFORMEL25VALUE")]
    public int? UserFormula25Value { get; set; }

    /// <summary>
    /// Creation stamp pair: a nullable timestamp plus a user name of up to 25 characters. Nothing
    /// in this class fills them in.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    /// <summary>
    /// Modification stamp pair, mirroring the creation pair with the same 25-character user limit.
    /// </summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
