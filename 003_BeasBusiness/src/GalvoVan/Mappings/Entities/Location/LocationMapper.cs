/*
 * Projects a location row into a DTO, trimming surrounding whitespace from the location code.
 */
using BeasBusiness.Models.Location;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Location
{
    internal static class LocationMapper
    {
        public static readonly Expression<Func<LocationDB, LocationDto>> FromDbToDto = db => new LocationDto
        {
            Code = db.Location.Trim()
        };
    }
}
