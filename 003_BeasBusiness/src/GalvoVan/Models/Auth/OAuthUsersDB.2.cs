using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Auth;

// Backing entity for the @BEAS_OAUTH_USERS table: mapping between an external
// OAuth provider identity and a native SAP B1 user.
[Table("@BEAS_OAUTH_USERS")]
[PrimaryKey(nameof(Code))]
[Auditable("OAuthUser", Category = "System")]
[NoPermissionResource("OAuth user mapping for SSO; not exposed via permission system")]
internal class OAuthUsersDB
{
    // Table Code column — the primary key.
    [Key]
    [Column("Code")]
    [StringLength(50)]
    public required string Code { get; set; }

    // Table Name column.
    [Column("Name")]
    [StringLength(100)]
    public required string Name { get; set; }

    // U_beas_provider = the external provider, e.g. "Google" | "Microsoft".
    [Column("U_beas_provider")]
    [StringLength(20)]
    public required string Provider { get; set; }

    // The user's id at the external provider.
    [Column("U_beas_provider_id")]
    [StringLength(100)]
    public required string ProviderUserId { get; set; }

    // Snapshot of the provider email at mapping time.
    [Column("U_beas_email")]
    [StringLength(255)]
    public required string Email { get; set; }

    // The native SAP User Code.
    [Column("U_beas_sap_user")]
    public required int SapUserCode { get; set; }
}
