using BeasBusiness.Models.MrpOrder;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository for MRP orders (read-only).</summary>
public interface IMrpOrdersRepository
{
    /// <summary>
    /// Read-only query, with no write counterpart.
    /// </summary>
    IQueryable<MrpOrderDto> Get();
}
