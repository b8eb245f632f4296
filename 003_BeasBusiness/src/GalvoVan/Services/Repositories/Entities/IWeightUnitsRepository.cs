using BeasBusiness.Models.WeightUnit;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Read-only contract that exposes weight units as a composable query.
/// </summary>
public interface IWeightUnitsRepository {
    IQueryable<WeightUnitDto> Get();
}
