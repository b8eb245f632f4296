using System;

namespace BeasBusiness.Models.Resource.FactoryCalendar
{
    /// <summary>Request body for bulk-applying capacities to a date range.</summary>
    public class FactoryCalendarCapacityRequestDto
    {
        /// <summary>Workday calendar number.</summary>
        public int Calendar { get; set; }

        /// <summary>First day of the range (inclusive).</summary>
        public DateTime From { get; set; }

        /// <summary>Last day of the range (inclusive).</summary>
        public DateTime To { get; set; }

        /// <summary>Monday capacity percentage.</summary>
        public int Monday { get; set; }

        /// <summary>Tuesday capacity percentage.</summary>
        public int Tuesday { get; set; }

        /// <summary>Wednesday capacity percentage.</summary>
        public int Wednesday { get; set; }

        /// <summary>Thursday capacity percentage.</summary>
        public int Thursday { get; set; }

        /// <summary>Friday capacity percentage.</summary>
        public int Friday { get; set; }

        /// <summary>Saturday capacity percentage.</summary>
        public int Saturday { get; set; }

        /// <summary>Sunday capacity percentage.</summary>
        public int Sunday { get; set; }

        /// <summary>Holiday capacity percentage.</summary>
        public int Holidays { get; set; }
    }

    /// <summary>Result of a bulk capacity update.</summary>
    public class FactoryCalendarCapacityResultDto
    {
        /// <summary>Number of calendar days updated.</summary>
        public int UpdatedDays { get; set; }
    }
}
