/*
 * Maps one permission catalog row in BEASWEB_PERMISSIONS for Entity Framework Core. The row is
 * keyed by its code and carries resource, category, module and description text, each bounded by
 * StringLength.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Permission
{
    /// <summary>
    /// Catalog row describing a permission code.
    /// </summary>
    [Table("BEASWEB_PERMISSIONS")]
    [PrimaryKey(nameof(Code))]
    [NotAuditable("Registry-driven catalog; changes require a code deployment")]
    [NoPermissionResource("Permission catalog (self-reference)")]
    internal class PermissionDB
    {
        /// <summary>
        /// [Key] and the class-level PrimaryKey both name Code, so the key stays a single column
        /// holding codes of up to 100 characters.
        /// </summary>
        [Key]
        [Column("CODE")]
        [StringLength(100)]
        public required string Code { get; set; }

        [Column("RESOURCE")]
        [StringLength(50)]
        public required string Resource { get; set; }

        [Column("CATEGORY")]
        [StringLength(50)]
        public required string Category { get; set; }

        [Column("DESCRIPTION")]
        [StringLength(200)]
        public string? Description { get; set; }

        [Column("MODULE")]
        [StringLength(50)]
        public required string Module { get; set; }

        /// <summary>
        /// Both flags default to true, so a row built without setting them claims Full Control
        /// support and system status.
        /// </summary>
        [Column("SUPPORTSFULL")]
        public bool SupportsFullControl { get; set; } = true;

        [Column("ISSYSTEM")]
        public bool IsSystem { get; set; } = true;
    }
}
