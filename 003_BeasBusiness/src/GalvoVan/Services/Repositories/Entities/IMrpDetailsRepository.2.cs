using BeasBusiness.Models.MrpDetail;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository for MRP result details (read-only).</summary>
public interface IMrpDetailsRepository
{
    /// <summary>
    /// Read-only query, with no write counterpart.
    /// </summary>
    IQueryable<MrpDetailDto> Get();
}
