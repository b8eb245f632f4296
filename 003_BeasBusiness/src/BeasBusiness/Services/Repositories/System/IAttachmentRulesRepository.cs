using BeasBusiness.Models.FileStore;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Provides the <see cref="AttachmentRules"/> that govern attachment uploads.
/// </summary>
public interface IAttachmentRulesRepository
{
    /// <summary>
    /// Reads the current rules each time; callers check uploads against the result.
    /// </summary>
    Task<AttachmentRules> GetAsync();
}
