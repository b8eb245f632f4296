using System;
using System.Linq.Expressions;
using GalvoVan.Models.TimeOperator;

namespace GalvoVan.Mappings.Entities.TimeOperator;

internal static class TimeOperatorMapper
{
    /// <summary>
    /// Expression tree so Entity Framework Core translates the projection into the query instead of
    /// mapping in memory.
    /// </summary>
    public static readonly Expression<Func<TimeOperatorDB, TimeOperatorDto>> FromDbToDto = db => new TimeOperatorDto
    {
        Code = db.Code,
        Name = db.Name
    };
}
