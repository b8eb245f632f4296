/*
 * Exposes language lookup entries only as a composable query, with no writes.
 */
using BeasBusiness.Models.Language;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface ILanguagesRepository
    {
        IQueryable<LanguageLookupDto> Get();
    }
}
