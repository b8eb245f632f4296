using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Auth;

/// <summary>
/// Mapping from an SSO provider user (Google/Microsoft/GitHub) to a SAP business user.
/// </summary>
[Table("@BEAS_OAUTH_USERS")]
[PrimaryKey(nameof(Code))]
[Auditable("OAuthUser", Category = "System")]
[NoPermissionResource("OAuth user mapping for SSO; not exposed via permission system")]
internal class OAuthUsersDB
{
    /// <summary>Internal row code.</summary>
    [Key]
    [Column("Code")]
    [StringLength(50)]
    public required string Code { get; set; }

    /// <summary>Internal row name.</summary>
    [Column("Name")]
    [StringLength(100)]
    public required string Name { get; set; }

    /// <summary>OAuth provider (google/microsoft/github).</summary>
    [Column("U_beas_provider")]
    [StringLength(20)]
    public required string Provider { get; set; }

    /// <summary>Provider-side user identifier.</summary>
    [Column("U_beas_provider_id")]
    [StringLength(100)]
    public required string ProviderUserId { get; set; }

    /// <summary>Email address as reported by the provider.</summary>
    [Column("U_beas_email")]
    [StringLength(255)]
    public required string Email { get; set; }

    /// <summary>Resolved SAP user code.</summary>
    [Column("U_beas_sap_user")]
    public required int SapUserCode { get; set; }
}
