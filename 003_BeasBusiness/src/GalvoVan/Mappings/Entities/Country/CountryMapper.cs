/*
 * Projects country rows into DTOs as an expression tree, trimming padding from the code but
 * passing the name through unchanged.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Country;

namespace BeasBusiness.Mappings.Entities.Country
{
    internal static class CountryMapper
    {
        public static readonly Expression<Func<CountryDB, CountryDto>> FromDbToDto = db =>
            new CountryDto
            {
                Code = db.Code.Trim(),
                Name = db.Name
            };
    }
}
