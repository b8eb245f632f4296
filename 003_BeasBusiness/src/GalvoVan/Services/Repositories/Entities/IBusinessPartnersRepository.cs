/*
 * Read-only business partners as a queryable, plus a lookup by card code.
 */
using BeasBusiness.Models.BusinessPartner;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBusinessPartnersRepository
{
  IQueryable<BusinessPartnerDto> Get();
  Task<BusinessPartnerDto?> GetByKeyAsync(string cardCode);
}
