using System.Linq.Expressions;
using GalvoVan.Models.Country;

namespace GalvoVan.Mappings.Entities.Country
{
    internal static class CountryMapper
    {
        /// <summary>
        /// Only Code is trimmed. Name passes through as stored.
        /// </summary>
        public static readonly Expression<Func<CountryDB, CountryDto>> FromDbToDto = db =>
            new CountryDto
            {
                Code = db.Code.Trim(),
                Name = db.Name
            };
    }
}
