/*
 * Maps one row of BEASWEB_GROUP_PERMISSIONS for Entity Framework Core: the access-level code a
 * group holds for one permission code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Permission
{
    /// <summary>
    /// The composite key allows at most one level per group and permission code, so a second
    /// assignment for the same pair has to update the existing row.
    /// </summary>
    [Table("BEASWEB_GROUP_PERMISSIONS")]
    [PrimaryKey(nameof(GroupId), nameof(PermissionCode))]
    [Auditable("GroupPermission", Category = "Administration")]
    [NoPermissionResource("Group permission assignments (admin via 'admin.permissions')")]
    internal class GroupPermissionDB
    {
        [Column("GROUPID")]
        public short GroupId { get; set; }

        [Column("PERMISSIONCODE")]
        [StringLength(100)]
        public required string PermissionCode { get; set; }

        /// <summary>Single-character persistence code ("F", "R", ...).</summary>
        [Column("LEVEL")]
        [StringLength(1)]
        public required string Level { get; set; }
    }
}
