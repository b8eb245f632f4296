using BeasBusiness.Models.CostCenter;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for cost centres (<c>A_KST</c>).
/// </summary>
public interface ICostCentersRepository
{
    /// <summary>
    /// Query only, with no write members.
    /// </summary>
    IQueryable<CostCenterDto> Get();
}
