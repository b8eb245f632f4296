using BeasBusiness.Models.MrpResult;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository for MRP results (read-only).</summary>
public interface IMrpResultsRepository
{
    /// <summary>
    /// Read-only query, with no write counterpart.
    /// </summary>
    IQueryable<MrpResultDto> Get();
}
