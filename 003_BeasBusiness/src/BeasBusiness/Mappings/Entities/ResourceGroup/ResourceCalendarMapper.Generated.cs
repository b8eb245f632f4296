/*
 * Builds FromDbToDto, an expression tree with two inputs, a ResourceCalendarDB row and a
 * FactoryCalendarDB day, which together produce one ResourceCalendarDto. Most values come from the
 * resource calendar row. ResourceType and Resource are trimmed, and DateId is copied into Date,
 * the only field whose name differs. Group and the factory day's Info are trimmed only when
 * present and otherwise become null. The field is declared in the other part of the class, and the
 * static constructor fills it once before first use.
 */
using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Models.ResourceGroup;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.ResourceGroup;

/// <summary>
/// Mapper per configurare il mapping tra <see cref="ResourceCalendarDB"/> e <see cref="ResourceCalendarDto"/>.
/// </summary>
internal static partial class ResourceCalendarMapper
{

    /// <summary>
    /// If a property name no longer resolves, Expression.Bind fails here, and the class then throws
    /// TypeInitializationException on every access.
    /// </summary>
    static ResourceCalendarMapper()
    {
        // Parameter for the resource calendar row. It is the lambda's first argument, so callers
        // pass the row before the factory day.
        var db = Expression.Parameter(typeof(ResourceCalendarDB), "db");
        // Parameter for the factory calendar day. Unlike db, it may be null, because CalendarInfo
        // checks it before reading Info.
        var factoryDay = Expression.Parameter(typeof(FactoryCalendarDB), "factoryDay");

        // Null handling differs by field: ResourceType and Resource are trimmed without a guard,
        // while Group is trimmed only when not null. CalendarInfo uses AndAlso, so Info is not
        // read when factoryDay is null. A null day gives null, a day whose Info is null gives
        // null, and a day with Info " Off " gives "Off". The values from DayStart through
        // ResourceTime are copied unchanged.
        FromDbToDto = Expression.Lambda<Func<ResourceCalendarDB, FactoryCalendarDB, ResourceCalendarDto>>(
            Expression.MemberInit(
                Expression.New(typeof(ResourceCalendarDto)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.ResourceType))!.SetMethod!, Expression.Call(Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.ResourceType))!.GetMethod!), typeof(string).GetMethod(nameof(string.Trim), Type.EmptyTypes)!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.Resource))!.SetMethod!, Expression.Call(Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.Resource))!.GetMethod!), typeof(string).GetMethod(nameof(string.Trim), Type.EmptyTypes)!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.Date))!.SetMethod!, Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.DateId))!.GetMethod!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.DayStart))!.SetMethod!, Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.DayStart))!.GetMethod!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.DayEnd))!.SetMethod!, Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.DayEnd))!.GetMethod!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.CapacityHoursPerDay))!.SetMethod!, Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.CapacityHoursPerDay))!.GetMethod!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.MachinePersonCount))!.SetMethod!, Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.MachinePersonCount))!.GetMethod!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.Group))!.SetMethod!, Expression.Condition(Expression.NotEqual(Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.Group))!.GetMethod!), Expression.Constant(null, typeof(string))), Expression.Call(Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.Group))!.GetMethod!), typeof(string).GetMethod(nameof(string.Trim), Type.EmptyTypes)!), Expression.Constant(null, typeof(string)))),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.CalendarWeekId))!.SetMethod!, Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.CalendarWeekId))!.GetMethod!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.InterruptionTime))!.SetMethod!, Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.InterruptionTime))!.GetMethod!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.LayerPlan))!.SetMethod!, Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.LayerPlan))!.GetMethod!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.CalendarPercent))!.SetMethod!, Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.CalendarPercent))!.GetMethod!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.ResourceTime))!.SetMethod!, Expression.Property(db, typeof(ResourceCalendarDB).GetProperty(nameof(ResourceCalendarDB.ResourceTime))!.GetMethod!)),
                Expression.Bind(typeof(ResourceCalendarDto).GetProperty(nameof(ResourceCalendarDto.CalendarInfo))!.SetMethod!, Expression.Condition(Expression.AndAlso(Expression.NotEqual(factoryDay, Expression.Constant(null, typeof(object))), Expression.NotEqual(Expression.Property(factoryDay, typeof(FactoryCalendarDB).GetProperty(nameof(FactoryCalendarDB.Info))!.GetMethod!), Expression.Constant(null, typeof(string)))), Expression.Call(Expression.Property(factoryDay, typeof(FactoryCalendarDB).GetProperty(nameof(FactoryCalendarDB.Info))!.GetMethod!), typeof(string).GetMethod(nameof(string.Trim), Type.EmptyTypes)!), Expression.Constant(null, typeof(string))))
            ),
            db, factoryDay
        );    

	}


}
