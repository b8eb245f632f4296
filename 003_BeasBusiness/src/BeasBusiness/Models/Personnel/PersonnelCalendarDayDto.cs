using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Personnel {

    /// <summary>
    /// Transport shape for one day of a personnel calendar (BEAS_PERS_TIMES).
    /// </summary>
    public class PersonnelCalendarDayDto
    {
        /// <summary>Day (DATEID).</summary>
        public required DateTime Date { get; set; }
        /// <summary>Scheduled minutes.</summary>
        public int? PlanMinutes { get; set; }
        /// <summary>Available minutes.</summary>
        public int? AvailableMinutes { get; set; }
        /// <summary>Stored attendance minutes.</summary>
        public int? AttendanceMinutes { get; set; }
        /// <summary>Stored daily attendance window start.</summary>
        public DateTime? AttendanceFrom { get; set; }
        /// <summary>Stored daily attendance window end.</summary>
        public DateTime? AttendanceTo { get; set; }
        /// <summary>Difference in minutes.</summary>
        public int? DifferenceMinutes { get; set; }
        /// <summary>Shift id.</summary>
        public string? ShiftId { get; set; }
        /// <summary>Absence-reason id.</summary>
        public string? AbsenceId { get; set; }
    }
}
