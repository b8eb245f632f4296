/*
 * CRUD over routing headers keyed by item code, so there is one header per item code.
 */
using BeasBusiness.Models.RoutingHeader;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IRoutingHeadersRepository
{
    IQueryable<RoutingHeaderDto> Get();
    Task<RoutingHeaderDto> GetByKeyAsync(string itemCode);
    Task<RoutingHeaderDto> CreateAsync(RoutingHeaderDto dto, string currentUser);
    Task<RoutingHeaderDto> UpdateAsync(string itemCode, RoutingHeaderDto dto, string currentUser);
    Task DeleteAsync(string itemCode);
}
