/*
 * Builds a manufacturer DTO from a database row, copying Code as stored and trimming surrounding
 * whitespace from ManufacturerName.
 */
using BeasBusiness.Models.Manufacturer;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Manufacturer;

// Expression projections powering EF Core's IQueryable.Select translation.
internal static class ManufacturerMapper
{
    public static readonly Expression<Func<ManufacturerDB, ManufacturerDto>> FromDBToDTO = db => new()
    {
        Code = db.Code,
        ManufacturerName = db.ManufacturerName.Trim(),
    };
}
