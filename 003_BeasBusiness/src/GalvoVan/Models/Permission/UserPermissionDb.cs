/*
 * Maps one row of BEASWEB_USER_PERMISSIONS for Entity Framework Core: a level code held by one
 * user for one permission code, shaped like the group table but keyed by user.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Permission
{
    /// <summary>
    /// Per-user permission override.
    /// </summary>
    [Table("BEASWEB_USER_PERMISSIONS")]
    [PrimaryKey(nameof(UserId), nameof(PermissionCode))]
    [Auditable("UserPermission", Category = "Administration")]
    [NoPermissionResource("User permission overrides (admin via 'admin.permissions')")]
    internal class UserPermissionDB
    {
        /// <summary>
        /// Forms the composite key together with PermissionCode, so each user has at most one
        /// override per code.
        /// </summary>
        [Column("USERID")]
        public short UserId { get; set; }

        [Column("PERMISSIONCODE")]
        [StringLength(100)]
        public required string PermissionCode { get; set; }

        /// <summary>Single-character persistence code ("F", "R", ...).</summary>
        [Column("LEVEL")]
        [StringLength(1)]
        public required string Level { get; set; }
    }
}
