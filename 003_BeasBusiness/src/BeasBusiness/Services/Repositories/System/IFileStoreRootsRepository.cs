namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Resolves the on-disk folders every file-store module reads/writes under (pictures, attachments,
/// QC copies).
/// </summary>
public interface IFileStoreRootsRepository
{
    /// <summary>
    /// Every file-store module resolves its folder here instead of from its own setting.
    /// </summary>
    Task<string> GetPicturesRootAsync();
    Task<string> GetAttachmentsRootAsync();
    Task<string> GetQcCopiesRootAsync();
}
