/*
 * Maps configurator formulas from table BEAS_CAFT_FORMEL, keyed by a formula name of up to 20
 * characters and audited as master data. Each row holds a description, the formula definition and
 * a column type code with a length.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Configurator.ConfiguratorFormula;

[Table("BEAS_CAFT_FORMEL")]
[PrimaryKey("Formula")]
[Auditable("ConfiguratorFormula", Category = "MasterData")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class ConfiguratorFormulaDB
{
    [Key]
    [Column("FORMEL")]
    [StringLength(20)]
    public required string Formula { get; set; }

    [Column("BESCHREIBUNG")]
    [StringLength(255)]
    public string? Description { get; set; }

    [Column("FORMELDEF")]
    [StringLength(255)]
    public string? FormulaDefinition { get; set; }

    /// <summary>
    /// This one-character type code pairs with ColumnLength below.
    /// </summary>
    [Column("COLTYP")]
    [StringLength(1)]
    public string? ColumnType { get; set; }

    [Column("COLLEN")]
    public int? ColumnLength { get; set; }
}
