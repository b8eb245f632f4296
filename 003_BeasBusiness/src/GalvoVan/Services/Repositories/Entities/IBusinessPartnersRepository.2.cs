using BeasBusiness.Models.BusinessPartner;
namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Read-only repository for business partners (<c>A_KundenLief</c>).
/// </summary>
public interface IBusinessPartnersRepository
{
    /// <summary>
    /// Query only. There are no write members for business partners.
    /// </summary>
    IQueryable<BusinessPartnerDto> Get();
    /// <summary>
    /// Returns null for an unknown card code.
    /// </summary>
    Task<BusinessPartnerDto?> GetByKeyAsync(string cardCode);
}
