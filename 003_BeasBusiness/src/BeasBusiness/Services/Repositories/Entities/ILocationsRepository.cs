/*
 * Exposes locations only as a composable query, with no write operations.
 */
using BeasBusiness.Models.Location;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface ILocationsRepository
    {
        IQueryable<LocationDto> Get();
    }
}
