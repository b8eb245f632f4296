/*
 * Maps BEASWEB_HOME_CONFIG to an EF Core entity keyed by user code alone. Each user therefore has
 * exactly one home layout, stored as JSON with a modification time and a version number.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.UserHomeConfig
{
    [Table("BEASWEB_HOME_CONFIG")]
    [PrimaryKey(nameof(UserCode))]
    [NotAuditable("UI preferences (home page layout per user)")]
    [NoPermissionResource("Per-user home page customisation; user-owned")]
    internal class UserHomeConfigDB
    {
        [Key]
        [Column("USERCODE")]
        [StringLength(50)]
        public required string UserCode { get; set; }

        [Column("CONFIGJSON")]
        public string? ConfigJson { get; set; }

        [Column("MODIFIEDAT")]
        public DateTime? ModifiedAt { get; set; }

        /// <summary>
        /// New instances start at version 1; nothing in this class increments it.
        /// </summary>
        [Column("VERSION")]
        public int Version { get; set; } = 1;
    }
}
