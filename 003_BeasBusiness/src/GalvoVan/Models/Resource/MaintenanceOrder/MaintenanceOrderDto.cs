/*
 * Public, flattened view of a maintenance calendar row that adds values from its maintenance
 * object and plan next to the row's own columns. The three key fields repeat the entity's
 * composite key, so each must be set when building an instance. Only Date goes through
 * WallClockDateTimeConverter during System.Text.Json serialization; ReleaseDate and the timestamps
 * use the serializer's default DateTime handling.
 */
using BeasBusiness.Others.Shared;
using System.Text.Json.Serialization;
using System;

namespace BeasBusiness.Models.Resource.MaintenanceOrder
{
    public class MaintenanceOrderDto
    {
        // ── Key fields ───────────────────────────────────────────────────
        public required int MaintenanceNumber { get; set; }
        public required string PlanId { get; set; }
        public required int DocEntry { get; set; }

        // ── MaintenanceObject-derived properties ─────────────────────────
        public string? MaintenanceId { get; set; }

        // ── Order-level properties (from BEAS_MAINTENANCE_CALENDAR) ──────
        [JsonConverter(typeof(WallClockDateTimeConverter))]
        public DateTime? Date { get; set; }
        public string? Remarks { get; set; }
        public int? Status { get; set; }
        public int? WorkOrderId { get; set; }
        public int? ServiceCallId { get; set; }
        public int? RecurrenceId { get; set; }

        // ── MaintenancePlan-derived properties ───────────────────────────
        public string? PlanRemarks { get; set; }
        public string? PlanBitmapName { get; set; }
        public int? PlanColorId { get; set; }

        // ── UDF fields ───────────────────────────────────────────────────
        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public string? UDF4 { get; set; }

        // ── Release fields ───────────────────────────────────────────────
        public int? Released { get; set; }
        /// <summary>
        /// The entity's ReleaseStationId has no counterpart among these release fields.
        /// </summary>
        public string? ReleasedByPersonnelId { get; set; }
        public string? ReleasedByName { get; set; }
        public DateTime? ReleaseDate { get; set; }
        public string? ReleaseNotes { get; set; }

        // ── Source object ────────────────────────────────────────────────
        public string? BaseObjectType { get; set; }
        /// <summary>
        /// These share names with the maintenance object's string source pair; its numeric document
        /// reference is not carried here.
        /// </summary>
        public string? BaseObjectId { get; set; }

        // ── Standard properties ──────────────────────────────────────────
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
