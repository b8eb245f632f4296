/*
 * Maps the variables of configurator formulas from BEAS_CAFT_FORMEL_VAR. The key is the pair of
 * formula and variable names, so one formula can own many variables. Formula holds the same kind
 * of name as the key of the formula table. OriginName names an entry of the same kind as the key
 * of the variable-origin table, and OriginType holds a one-letter code for the origin.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Configurator.ConfiguratorFormulaVariable;

[Table("BEAS_CAFT_FORMEL_VAR")]
[PrimaryKey("Formula", "Variable")]
[Auditable("ConfiguratorFormulaVariable", Category = "MasterData")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class ConfiguratorFormulaVariableDB
{
    [Key]
    [Column("FORMEL")]
    [StringLength(20)]
    public required string Formula { get; set; }

    /// <summary>
    /// Together with the PrimaryKey attribute, this second Key makes the key composite. The same
    /// variable name may therefore recur under different formulas, but only once per formula.
    /// </summary>
    [Key]
    [Column("VARIABLE")]
    [StringLength(20)]
    public required string Variable { get; set; }

    [Column("BEZEICHNUNG")]
    [StringLength(50)]
    public string? Description { get; set; }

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

    [Column("SORT_ID")]
    public int? SortId { get; set; }
}
