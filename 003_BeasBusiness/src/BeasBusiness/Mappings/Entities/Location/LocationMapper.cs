/*
 * Projects location rows into DTOs as an expression, keeping only the location code with
 * surrounding whitespace trimmed.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Location;

namespace BeasBusiness.Mappings.Entities.Location;

internal static class LocationMapper
{
    public static readonly Expression<Func<LocationDB, LocationDto>> FromDbToDto =
        db => new LocationDto
        {
            Code = db.Location.Trim()
        };
}
