/*
 * Declares one async read of the web system setup, which may return null.
 */
using BeasBusiness.Models.BeasWebSysSetup;

namespace BeasBusiness.Services.Repositories.System;

public interface IBeasWebSysSetupRepository
{
    Task<BeasWebSysSetupDto?> GetAsync(CancellationToken cancellationToken);
}
