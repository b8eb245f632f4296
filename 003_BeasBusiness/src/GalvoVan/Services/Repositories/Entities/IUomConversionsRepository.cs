using BeasBusiness.Models.UnitOfMeasure.UomConversion;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Read-only contract that exposes UoM conversion rows as a composable query.
/// </summary>
public interface IUomConversionsRepository {
    IQueryable<UomConversionDto> Get();
}
