/*
 * Maps SAP's OCLT activity-type table as a short Code key plus a required name of up to 50
 * characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Activity;

[Table("OCLT")]
[NoPermissionResource("Covered by 'qc-orders'")]
internal class ActivityTypeDB
{
    [Key]
    [Column("Code")]
    public short Code { get; set; }

    [Column("Name")]
    [StringLength(50)]
    public string Name { get; set; } = null!;
}
