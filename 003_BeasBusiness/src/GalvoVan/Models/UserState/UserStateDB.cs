/*
 * Maps BEASWEB_USER_STATE to an EF Core entity that stores JSON values per user under named keys,
 * each with a modification time and a version.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.UserState
{
    /// <summary>
    /// User code plus state key form the key, so a user holds one value per key.
    /// </summary>
    [Table("BEASWEB_USER_STATE")]
    [PrimaryKey(nameof(UserCode), nameof(StateKey))]
    [NotAuditable("UI state (per-user blobs: recent items)")]
    [NoPermissionResource("Per-user personal UI state; user-owned")]
    internal class UserStateDB
    {
        [Column("USERCODE")]
        [StringLength(50)]
        public required string UserCode { get; set; }

        /// <summary>
        /// State keys may be up to 120 characters long.
        /// </summary>
        [Column("STATEKEY")]
        [StringLength(120)]
        public required string StateKey { get; set; }

        [Column("VALUEJSON")]
        public string? ValueJson { get; set; }

        [Column("MODIFIEDAT")]
        public DateTime? ModifiedAt { get; set; }

        /// <summary>
        /// Starts at 1 for new instances; nothing here changes it.
        /// </summary>
        [Column("VERSION")]
        public int Version { get; set; } = 1;
    }
}
