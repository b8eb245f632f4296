/*
 * Queries QC order lines and updates one by its four-part key from a separate changes DTO; the
 * update result is nullable.
 */
using BeasBusiness.Models.QcOrder.QcOrderLine;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IQcOrderLinesRepository
{
    IQueryable<QcOrderLineDto> Get();
    Task<QcOrderLineDto?> UpdateAsync(string chargeId, int documentNumber, string nodeId, int positionId, QcOrderLineUpdateDto changes, string currentUser);
}
