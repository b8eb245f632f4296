/*
 * Projects a country row onto its transfer object, trimming surrounding spaces from the code and
 * copying the name as stored.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Country;

namespace BeasBusiness.Mappings.Entities.Country;

internal static class CountryMapper
{
    public static readonly Expression<Func<CountryDB, CountryDto>> FromDbToDto = db => new CountryDto
    {
        Code = db.Code.Trim(),
        Name = db.Name
    };
}
