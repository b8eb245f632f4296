using GalvoVan.Models.BriletroWebSysSetup;

namespace GalvoVan.Services.Repositories.System;

/// <summary>
/// Reads the web system setup row.
/// </summary>
public interface IBriletroWebSysSetupRepository
{
    /// <summary>
    /// Null means no setup row is available.
    /// </summary>
    Task<BriletroWebSysSetupDto?> GetAsync(CancellationToken cancellationToken);
}
