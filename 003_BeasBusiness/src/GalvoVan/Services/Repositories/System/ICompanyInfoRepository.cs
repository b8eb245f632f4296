/*
 * Declares one async read of company information, which may return null.
 */
using BeasBusiness.Models.CompanyInfo;

namespace BeasBusiness.Services.Repositories.System;

public interface ICompanyInfoRepository
{
    Task<CompanyInfoDto?> GetAsync(CancellationToken cancellationToken);
}
