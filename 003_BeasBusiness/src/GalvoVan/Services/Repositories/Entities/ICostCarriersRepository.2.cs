using BeasBusiness.Models.CostCarrier;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for cost carriers (<c>A_KTraeger</c>).
/// </summary>
public interface ICostCarriersRepository
{
    /// <summary>
    /// Query only, with no write members.
    /// </summary>
    IQueryable<CostCarrierDto> Get();
}
