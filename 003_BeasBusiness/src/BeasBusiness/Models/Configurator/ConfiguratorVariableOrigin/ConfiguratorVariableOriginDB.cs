/*
 * Maps named origins for configurator variables from BEAS_CAFT_HERKUNFT, keyed by a name of up to
 * 50 characters and audited as master data. Each row holds a one-letter kind, a value of up to 255
 * characters and a script.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Configurator.ConfiguratorVariableOrigin;

[Table("BEAS_CAFT_HERKUNFT")]
[PrimaryKey("OriginName")]
[Auditable("ConfiguratorVariableOrigin", Category = "MasterData")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class ConfiguratorVariableOriginDB
{
    [Key]
    [Column("HERKUNFTNAME")]
    [StringLength(50)]
    public required string OriginName { get; set; }

    [Column("TYP")]
    [StringLength(1)]
    public string? OriginKind { get; set; }

    [Column("HERKUNFTWERT")]
    [StringLength(255)]
    public string? OriginValue { get; set; }

    /// <summary>
    /// Unlike the other text columns, this one has no StringLength, so no length limit is declared
    /// for the script.
    /// </summary>
    [Column("HERKUNFTSCRIPT")]
    public string? OriginScript { get; set; }
}
