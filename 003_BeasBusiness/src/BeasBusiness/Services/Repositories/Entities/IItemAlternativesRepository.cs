/*
 * Exposes item alternatives only as a composable query, with no writes.
 */
using BeasBusiness.Models.ItemAlternative;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemAlternativesRepository
    {
        IQueryable<ItemAlternativeDto> Get();
    }
}
