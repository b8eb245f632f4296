/*
 * Carries one resource planning entry to callers with the fields of ResourcePlanningDB.
 */
using System.Text.Json.Serialization;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Models.Resource.ResourcePlanning
{
    public class ResourcePlanningDto
    {
        public required string Resource { get; set; }

        /// <summary>
        /// DateFrom and DateTo are non-nullable, so a missing value arrives as default(DateTime).
        /// Both go through WallClockDateTimeConverter, unlike the two timestamps.
        /// </summary>
        [JsonConverter(typeof(WallClockDateTimeConverter))]
        public DateTime DateFrom { get; set; }

        [JsonConverter(typeof(WallClockDateTimeConverter))]
        public DateTime DateTo { get; set; }

        public decimal? CapacityHoursPerDay { get; set; }
        public decimal? MachinePersonCount { get; set; }
        public string? Reason { get; set; }
        public string? CheckCalendar { get; set; }
        public int? DayStartMinutes { get; set; }
        public int? DayEndMinutes { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
