/*
 * Plain data carrier with no logic: flags for run state and data checks, plus an end date, an
 * optional calendar maximum date and a flag for exceeding it.
 */
namespace BeasBusiness.Models.MrpCalculation
{
    public class MrpCalculationPreflightDto
    {
        public bool Running { get; set; }
        public string? LastStatus { get; set; }
        public bool DataCheckWarning { get; set; }
        public bool DataCheckOptOut { get; set; }

        public DateOnly EndDate { get; set; }
        public DateOnly? CalendarMaxDate { get; set; }
        public bool EndDateBeyondCalendar { get; set; }
    }
}
