using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.AccessGroup;

/// <summary>
/// Database reference to BEAS_ACCESSGROUP — the shop-floor permission access groups.
/// </summary>
[Table("BEAS_ACCESSGROUP")]
[PrimaryKey(nameof(Code))]
[NotAuditable("Read-only lookup; maintained on the desktop")]
// Resolved through 'bill-of-materials' and 'routing-headers', which carry the
// permission checks for this read-only access group reference.
[NoPermissionResource("Covered by 'bill-of-materials' and 'routing-headers'")]
internal class AccessGroupDB
{
    /// <summary>
    /// Key column is AccessGroup, not Code, so LINQ on Code translates to AccessGroup.
    /// </summary>
    [Key]
    [Column("AccessGroup"), StringLength(20)]
    public required string Code { get; set; }

    /// <summary>
    /// Optional; rows may carry no description.
    /// </summary>
    [Column("DESCRIPTION"), StringLength(100)]
    public string? Description { get; set; }
}
