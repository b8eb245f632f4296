namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Unlike the position variant, the work order document is identified by a string docEntry.
/// </summary>
public interface IWorkOrderDocumentsFileRepository {
    /// <summary>
    /// Uploads a file into the process folder for the specified work order document.
    /// Returns a tuple with (savedFileName, documentUrl).
    /// </summary>
    Task<(string SavedFileName, string DocumentUrl)> UploadAsync(string docEntry, string originalFileName, Stream stream);

    /// <summary>
    /// Retrieves the full file path for a stored process document attachment.
    /// </summary>
    Task<string?> GetFilePathAsync(string docEntry, string fileName);

    /// <summary>
    /// Deletes the stored file for the given work order document.
    /// </summary>
    Task DeleteAsync(string docEntry, string fileName);
}
