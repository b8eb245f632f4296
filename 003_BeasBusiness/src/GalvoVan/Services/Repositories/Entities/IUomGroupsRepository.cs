using BeasBusiness.Models.UnitOfMeasure.UomGroup;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Read-only contract that exposes UoM groups as a composable query.
/// </summary>
public interface IUomGroupsRepository {
    IQueryable<UomGroupDto> Get();
}
