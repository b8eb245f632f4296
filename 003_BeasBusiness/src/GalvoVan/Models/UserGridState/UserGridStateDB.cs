/*
 * Maps BEASWEB_TABLE_STATE to an EF Core entity that keeps one serialized grid state per user and
 * view, with a last-modified time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.UserGridState
{
    /// <summary>
    /// The composite key of UserCode and ViewId allows at most one stored state per user for each
    /// view id.
    /// </summary>
    [Table("BEASWEB_TABLE_STATE")]
    [PrimaryKey(nameof(UserCode), nameof(ViewId))]
    [NotAuditable("UI preferences (P13 grid state per user)")]
    [NoPermissionResource("Per-user grid state; user-owned")]
    internal class UserGridStateDB
    {
        [Column("USERCODE")]
        [StringLength(50)]
        public required string UserCode { get; set; }

        [Column("VIEWID")]
        [StringLength(100)]
        public required string ViewId { get; set; }

        /// <summary>
        /// Kept as raw JSON text; this class neither parses nor checks it.
        /// </summary>
        [Column("STATEJSON")]
        public string? StateJson { get; set; }

        [Column("MODIFIED")]
        public DateTime? ModifiedTimestamp { get; set; }
    }
}
