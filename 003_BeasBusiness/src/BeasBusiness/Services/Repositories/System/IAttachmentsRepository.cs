using BeasBusiness.Models.Attachment;
using BeasBusiness.Models.FileStore;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// File names are resolved under the configured attachments folder.
/// </summary>
public interface IAttachmentsRepository
{
    /// <summary>
    /// When overwrite is false, an existing file of the same name is handled by the result rather
    /// than replaced.
    /// </summary>
    Task<AttachmentUploadResult> UploadAsync(string originalFileName, Stream stream, bool overwrite);
    Task<FileStoreRulesDto> GetRulesAsync();

    /// <summary>
    /// Resolves a file name to its absolute path under the configured attachments folder.
    /// </summary>
    Task<string> GetFilePathAsync(string fileName);
}
