/*
 * Maps rows of BEAS_CAFT_FORMEL_VAR to an EF Core entity describing one variable of a configurator
 * formula, keyed by the Formula and Variable pair. Both key parts are required strings of up to 20
 * characters, and every other column is optional.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Configurator.ConfiguratorFormulaVariable;

[Table("BEAS_CAFT_FORMEL_VAR")]
[PrimaryKey(nameof(Formula), nameof(Variable))]
[Auditable("ConfiguratorFormulaVariable", Category = "MasterData")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class ConfiguratorFormulaVariableDB
{
    /// <summary>
    /// The Key attributes on both properties agree with the PrimaryKey attribute on the class,
    /// giving one row per distinct Formula and Variable pair; one variable name may appear under
    /// many formulas.
    /// </summary>
    [Key]
    [Column("FORMEL")]
    [StringLength(20)]
    public required string Formula { get; set; }

    [Key]
    [Column("VARIABLE")]
    [StringLength(20)]
    public required string Variable { get; set; }

    [Column("BEZEICHNUNG")]
    [StringLength(50)]
    public string? Description { get; set; }

    /// <summary>
    /// OriginType, ColumnType and AlwaysAsk each hold at most one character.
    /// </summary>
    [Column("HERKUNFTART")]
    [StringLength(1)]
    public string? OriginType { get; set; }

    [Column("HERKUNFTNAME")]
    [StringLength(255)]
    public string? OriginName { get; set; }

    [Column("ME")]
    [StringLength(20)]
    public string? Unit { get; set; }

    [Column("COLTYP")]
    [StringLength(1)]
    public string? ColumnType { get; set; }

    [Column("COLLEN")]
    public int? ColumnLength { get; set; }

    [Column("AENDERUNG")]
    [StringLength(1)]
    public string? AlwaysAsk { get; set; }

    [Column("AUSWAHL")]
    [StringLength(255)]
    public string? Choices { get; set; }

    [Column("GUELTIGKEIT")]
    [StringLength(10)]
    public string? Validity { get; set; }

    /// <summary>
    /// SortId is nullable, so a row may have no position of its own.
    /// </summary>
    [Column("SORT_ID")]
    public int? SortId { get; set; }

}
