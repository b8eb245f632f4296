/*
 * Maps a key-value store per workstation. Each row is identified by a station id and a variable id
 * together and holds an optional value of up to 255 characters, so one station can have many
 * variables and the same variable can exist for many stations.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.StationSetup
{
    /// <summary>
    /// Per-workstation variable storage. Reads/writes [BEAS_SYS_STATIONSETUP].
    /// </summary>
    [Table("BEAS_SYS_STATIONSETUP")]
    [Microsoft.EntityFrameworkCore.PrimaryKey(nameof(StationId), nameof(VariableId))]
    [Auditable("StationSetup", Category = "System")]
    [NoPermissionResource("Workstation-level setup, machine-bound")]
    internal class StationSetupDB
    {
        /// <summary>
        /// Both key properties carry Key, and the class-level PrimaryKey attribute fixes the
        /// composite order as StationId then VariableId.
        /// </summary>
        [Key]
        [Column("STATION_ID")]
        [StringLength(50)]
        public required string StationId { get; set; }

        [Key]
        [Column("VARIABLE_ID")]
        [StringLength(100)]
        public required string VariableId { get; set; }

        /// <summary>
        /// The value may be null, so a stored variable can exist without a value.
        /// </summary>
        [Column("VALUE_ID")]
        [StringLength(255)]
        public string? ValueId { get; set; }
    }
}
