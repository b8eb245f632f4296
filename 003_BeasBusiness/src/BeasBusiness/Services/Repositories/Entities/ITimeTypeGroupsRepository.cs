/*
 * Read contract for time type groups: a composable query plus lookup by code.
 */
using BeasBusiness.Models.TimeTypeGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ITimeTypeGroupsRepository
{
    IQueryable<TimeTypeGroupDto> Get();
    Task<TimeTypeGroupDto?> GetByKeyAsync(string code);
}
