/*
 * Reads the ContinuousInventory column from a CompanyInfo row without tracking. It returns the
 * result of ContinuousInventory.IsOn for that value in a CompanyInfoDto.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.CompanyInfo;

public class CompanyInfoService : ICompanyInfoRepository
{
    private readonly BeasDbContext beasContext;

    public CompanyInfoService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<CompanyInfoDto> GetAsync(CancellationToken cancellationToken)
    {
        // There is no ordering, so the row is whichever one the database returns first. With no
        // rows, the type's default value is passed on to IsOn.
        var continuousInventory = await beasContext.CompanyInfo
            .AsNoTracking()
            .Select(company => company.ContinuousInventory)
            .FirstOrDefaultAsync(cancellationToken);

        return new CompanyInfoDto
        {
            ContinuousInventory = ContinuousInventory.IsOn(continuousInventory)
        };
    }
}
