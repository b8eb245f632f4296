/*
 * Contract for units of measure: all units, or those for one item, as composable queries. It also
 * offers a lookup by UoM code and a quantity conversion driven by a request object.
 */
using BeasBusiness.Models.UnitOfMeasure;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IUnitsOfMeasureRepository {
    IQueryable<UnitOfMeasureDto> Get();
    IQueryable<UnitOfMeasureDto> GetByItem(string itemCode);
    Task<UnitOfMeasureDto> GetByKeyAsync(string uomCode);
    Task<QtyConversionResult> QtyConversionAsync(QtyConversionRequest request);
}
