/*
 * Exposes valuation keys as a composable query and keyed CRUD by valuation id; create and update
 * receive the acting user's name, delete only the id.
 */
using BeasBusiness.Models.QcValuation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for QC valuation keys (BQC_O_BEWERT).
/// </summary>
public interface IQcValuationsRepository
{
    IQueryable<QcValuationDto> Get();
    Task<QcValuationDto> GetByKeyAsync(string valuationId);
    Task<QcValuationDto> CreateAsync(QcValuationDto dto, string currentUser);
    Task<QcValuationDto> UpdateAsync(string valuationId, QcValuationDto dto, string currentUser);
    Task DeleteAsync(string valuationId);
}
