/*
 * Projects a resource calendar row and its factory calendar day into a calendar DTO. The
 * projection is an expression tree, so it can be composed into LINQ queries rather than only run
 * as a compiled delegate.
 */
using System.Linq.Expressions;

using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Models.ResourceGroup;

namespace BeasBusiness.Mappings.Entities.ResourceGroup;

internal static class ResourceCalendarMapper
{
	/// <summary>
	/// A null factoryDay or a null Info gives a null CalendarInfo. A null Group stays null instead
	/// of being trimmed. ResourceType and Resource are trimmed with no null check.
	/// </summary>
	public static readonly Expression<Func<ResourceCalendarDB, FactoryCalendarDB, ResourceCalendarDto>> FromDbToDto =
		(db, factoryDay) => new ResourceCalendarDto
		{
			ResourceType = db.ResourceType.Trim(),
			Resource = db.Resource.Trim(),
			Date = db.DateId,
			DayStart = db.DayStart,
			DayEnd = db.DayEnd,
			CapacityHoursPerDay = db.CapacityHoursPerDay,
			MachinePersonCount = db.MachinePersonCount,
			Group = db.Group != null ? db.Group.Trim() : null,
			CalendarWeekId = db.CalendarWeekId,
			InterruptionTime = db.InterruptionTime,
			LayerPlan = db.LayerPlan,
			CalendarPercent = db.CalendarPercent,
			ResourceTime = db.ResourceTime,
			CalendarInfo = (factoryDay != null && factoryDay.Info != null) ? factoryDay.Info.Trim() : null,
		};
}
