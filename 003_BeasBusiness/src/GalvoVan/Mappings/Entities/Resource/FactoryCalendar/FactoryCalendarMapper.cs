/*
 * Turns factory calendar day records into transfer objects, then into a domain object carrying
 * only the editable settings, and writes those settings back onto a stored record. The first step
 * is an expression tree, so it can be composed into LINQ queries.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.Resource.FactoryCalendar;

namespace BeasBusiness.Mappings.Entities.Resource.FactoryCalendar
{
    internal static class FactoryCalendarMapper
    {
        /// <summary>
        /// Copies every column one to one except DayPatternId, which is trimmed so a padded value
        /// such as "A  " becomes "A".
        /// </summary>
        public static readonly Expression<Func<FactoryCalendarDB, FactoryCalendarDto>> FromDbToDto = db =>
            new FactoryCalendarDto
            {
                DayNumber             = db.DayNumber,
                DateId                = db.DateId,
                CalendarWeekId        = db.CalendarWeekId,
                DayOfWeek             = db.DayOfWeek,
                WorkingDay            = db.WorkingDay,
                CapacityPercent       = db.CapacityPercent,
                CapacityPercent2      = db.CapacityPercent2,
                CapacityPercent3      = db.CapacityPercent3,
                CapacityPercent4      = db.CapacityPercent4,
                CapacityPercent5      = db.CapacityPercent5,
                CapacityPercent6      = db.CapacityPercent6,
                DayPatternId          = db.DayPatternId.Trim(),
                Info                  = db.Info,
                CreatedTimestamp      = db.CreatedTimestamp,
                CreatedUser           = db.CreatedUser,
                ModifiedTimestamp     = db.ModifiedTimestamp,
                ModifiedUser          = db.ModifiedUser,
            };

        /// <summary>
        /// Null DayPatternId becomes empty, and blank or whitespace-only Info becomes empty; other
        /// Info is trimmed, so "  note " becomes "note". Day, date, week and audit fields are left
        /// out.
        /// </summary>
        public static FactoryCalendarDomain FromDtoToDomain(FactoryCalendarDto dto)
        {
            return new FactoryCalendarDomain
            {
                DayPatternId     = (dto.DayPatternId ?? string.Empty).Trim(),
                WorkingDay       = dto.WorkingDay,
                CapacityPercent  = dto.CapacityPercent,
                CapacityPercent2 = dto.CapacityPercent2,
                CapacityPercent3 = dto.CapacityPercent3,
                CapacityPercent4 = dto.CapacityPercent4,
                CapacityPercent5 = dto.CapacityPercent5,
                CapacityPercent6 = dto.CapacityPercent6,
                Info             = string.IsNullOrWhiteSpace(dto.Info) ? string.Empty : dto.Info!.Trim(),
            };
        }

        /// <summary>
        /// Changes the given record in place and sets only the fields the domain object carries,
        /// writing them without further trimming. Day, date and audit columns keep their current
        /// values.
        /// </summary>
        public static void ApplyDomainToDb(FactoryCalendarDomain domain, FactoryCalendarDB db)
        {
            db.DayPatternId     = domain.DayPatternId;
            db.WorkingDay       = domain.WorkingDay;
            db.CapacityPercent  = domain.CapacityPercent;
            db.CapacityPercent2 = domain.CapacityPercent2;
            db.CapacityPercent3 = domain.CapacityPercent3;
            db.CapacityPercent4 = domain.CapacityPercent4;
            db.CapacityPercent5 = domain.CapacityPercent5;
            db.CapacityPercent6 = domain.CapacityPercent6;
            db.Info             = domain.Info;
        }
    }
}
