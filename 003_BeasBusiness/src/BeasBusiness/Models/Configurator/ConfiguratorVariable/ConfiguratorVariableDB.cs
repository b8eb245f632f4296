/*
 * Maps each row of the BEAS_CAFT_VAR table to one entity keyed by the variable name alone. The
 * class is marked for auditing under the MasterData category. It has no permission resource of its
 * own; access falls under 'work-order-positions'.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Configurator.ConfiguratorVariable;

[Table("BEAS_CAFT_VAR")]
[PrimaryKey(nameof(Variable))]
[Auditable("ConfiguratorVariable", Category = "MasterData")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class ConfiguratorVariableDB
{
    /// <summary>
    /// Variable is the only key, so Entity Framework Core treats two rows with equal Variable
    /// values as the same tracked entity.
    /// </summary>
    [Key]
    [Column("VARIABLE")]
    [StringLength(20)]
    public required string Variable { get; set; }

    [Column("BEZEICHNUNG")]
    [StringLength(50)]
    public string? Description { get; set; }

    [Column("ME")]
    [StringLength(20)]
    public string? Unit { get; set; }

    [Column("HERKUNFTART")]
    [StringLength(1)]
    public string? OriginType { get; set; }

    [Column("HERKUNFTNAME")]
    [StringLength(255)]
    public string? OriginName { get; set; }

    [Column("AUSWAHL")]
    [StringLength(255)]
    public string? Choices { get; set; }

    [Column("COLTYP")]
    [StringLength(1)]
    public string? ColumnType { get; set; }

    [Column("COLLEN")]
    public int? ColumnLength { get; set; }

    /// <summary>
    /// AlwaysAsk, OriginType and ColumnType are one-character string codes, not booleans or enums,
    /// so callers compare them as text.
    /// </summary>
    [Column("AENDERUNG")]
    [StringLength(1)]
    public string? AlwaysAsk { get; set; }

    [Column("GUELTIGKEIT")]
    [StringLength(10)]
    public string? Validity { get; set; }
}
