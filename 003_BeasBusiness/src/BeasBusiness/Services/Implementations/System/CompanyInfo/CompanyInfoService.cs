/*
 * Reads the continuous-inventory column from the first CompanyInfo row, without change tracking,
 * and turns that one value into two flags: ContinuousInventory comes from IsOn, and
 * PerpetualInventory from IsExactlyYes. When no row exists, the default value of the column's type
 * is passed to both checks.
 */
namespace BeasBusiness.Services.Implementations.System.CompanyInfo;

using BeasBusiness.Data;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// <see cref="ICompanyInfoRepository"/> — reads the company's inventory mode from the
/// <c>CompanyInfo</c> entity of the <see cref="BeasDbContext"/>.
/// </summary>
public class CompanyInfoService(BeasDbContext beasContext) : ICompanyInfoRepository
{
    public async Task<CompanyInfoDto> GetAsync(CancellationToken cancellationToken)
    {
        var managesContInventory = await beasContext.CompanyInfo.AsNoTracking()
            .Select(c => c.ContinuousInventory)
            .FirstOrDefaultAsync(cancellationToken);

        return new CompanyInfoDto
        {
            ContinuousInventory = ContinuousInventory.IsOn(managesContInventory),
            PerpetualInventory  = ContinuousInventory.IsExactlyYes(managesContInventory),
        };
    }
}
