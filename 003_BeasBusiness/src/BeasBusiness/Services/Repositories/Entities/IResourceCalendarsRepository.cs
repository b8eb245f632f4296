/*
 * Read-only contract exposing resource calendar entries as a composable query.
 */
using BeasBusiness.Models.ResourceGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceCalendarsRepository
{
    IQueryable<ResourceCalendarDto> Get();
}
