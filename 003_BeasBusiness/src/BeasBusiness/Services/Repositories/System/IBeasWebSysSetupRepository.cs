using BeasBusiness.Models.BeasWebSysSetup;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Extensible Bea's-side system settings.
/// </summary>
public interface IBeasWebSysSetupRepository
{
    /// <summary>
    /// Returns the whole settings object in one read.
    /// </summary>
    Task<BeasWebSysSetupDto> GetAsync(CancellationToken cancellationToken);

    /// <summary>Derived customer identifier, or null while it is not set up.</summary>
    Task<string?> GetCustomerIdentifierAsync(CancellationToken cancellationToken);
}
