/*
 * CRUD contract for QC valuations keyed by a string valuation ID; create and update take the
 * acting user, delete does not.
 */
using BeasBusiness.Models.QcValuation;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IQcValuationsRepository
{
    IQueryable<QcValuationDto> Get();
    Task<QcValuationDto?> GetByKeyAsync(string valuationId);
    Task<QcValuationDto> CreateAsync(QcValuationDto dto, string currentUser);
    Task<QcValuationDto> UpdateAsync(string valuationId, QcValuationDto dto, string currentUser);
    Task DeleteAsync(string valuationId);
}
