/*
 * Maps table BEAS_PRESENCETYPE to an EF Core entity keyed by the single 20-character PRESENCETYPE
 * column, with an optional 255-character description and a 20-character wage type. Unlike the
 * personnel tables, it has no audit columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Personnel;

[Auditable("PresenceType", Category = "Attendance")]
[NoPermissionResource("Covered by 'personnel'")]
[Table("BEAS_PRESENCETYPE")]
internal class PresenceTypeDB
{
    [Key]
    [Column("PRESENCETYPE")]
    [StringLength(20)]
    public string Code { get; set; } = null!;

    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string? Description { get; set; }

    [Column("WAGETYPE")]
    [StringLength(20)]
    public string? WageType { get; set; }
}
