/*
 * Stores per-station key/value settings in BEAS_SYS_STATIONSETUP, one row per StationId and
 * VariableId pair, with the value in the nullable ValueId column. It is audited under System, and
 * its attribute text gives it no permission resource.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.StationSetup
{
    [NoPermissionResource("Workstation-level setup, machine-bound")]
    [Table("BEAS_SYS_STATIONSETUP")]
    [PrimaryKey(nameof(StationId), nameof(VariableId))]
    [Auditable("StationSetup", Category = "System")]
    internal class StationSetupDB
    {
        [Key, Column("STATION_ID"), StringLength(50)]
        public required string StationId { get; set; }

        [Key, Column("VARIABLE_ID"), StringLength(100)]
        public required string VariableId { get; set; }

        [Column("VALUE_ID"), StringLength(255)]
        public string? ValueId { get; set; }
    }
}
