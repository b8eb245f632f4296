/*
 * Maps the BEAS_CAFT_VARIANTE table, where each row holds one named parameter of a numbered
 * variant. The key is the pair of Variant and Parameter, so a variant can carry many parameters
 * but each name only once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Configurator.ConfiguratorVariantParameter;

[Table("BEAS_CAFT_VARIANTE")]
[PrimaryKey(nameof(Variant), nameof(Parameter))]
[Auditable("ConfiguratorVariantParameter", Category = "MasterData")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class ConfiguratorVariantParameterDB
{
    [Key]
    [Column("VARIANTE")]
    public int Variant { get; set; }

    [Key]
    [Column("Parameter")]
    [StringLength(50)]
    public required string Parameter { get; set; }

    [Column("BEZEICHNUNG")]
    [StringLength(512)]
    public string? Description { get; set; }

    /// <summary>
    /// Content has no length attribute, unlike the other string columns.
    /// </summary>
    [Column("INHALT")]
    public string? Content { get; set; }
}
