/*
 * Exposes resource calendar entries only as a composable, read-only query.
 */
using BeasBusiness.Models.ResourceGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceCalendarsRepository
{
    IQueryable<ResourceCalendarDto> Get();
}
