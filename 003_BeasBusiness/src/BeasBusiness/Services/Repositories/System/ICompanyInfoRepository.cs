using BeasBusiness.Models.CompanyInfo;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// General company information — backs both the "General / Company Information" admin page and
/// the "about" page. See <see cref="CompanyInfoDto"/> for the fields.
/// </summary>
public interface ICompanyInfoRepository
{
    /// <summary>
    /// One object serves both the admin page and the about page.
    /// </summary>
    Task<CompanyInfoDto> GetAsync(CancellationToken cancellationToken);
}
