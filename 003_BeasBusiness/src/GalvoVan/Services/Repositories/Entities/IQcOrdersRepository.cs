/*
 * Queries QC orders, updates one by charge id, document number and node id, and sets its batch
 * blocked flag; that call's result is nullable.
 */
using BeasBusiness.Models.QcOrder;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IQcOrdersRepository
{
    IQueryable<QcOrderDto> Get();
    Task<QcOrderDto> UpdateAsync(string chargeId, int documentNumber, string nodeId, QcOrderDto dto, string currentUser);
    Task<QcOrderDto?> SetBatchBlockedAsync(string chargeId, int documentNumber, string nodeId, bool blocked);
}
