namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Position documents are addressed by integer docEntry plus lineNumber.
/// </summary>
public interface IWorkOrderPositionDocumentsFileRepository {
    /// <summary>
    /// Uploads a file into the process folder for the specified work order position document.
    /// Returns a tuple with (savedFileName, documentUrl).
    /// </summary>
    Task<(string SavedFileName, string DocumentUrl)> UploadAsync(int docEntry, int lineNumber, string originalFileName, Stream stream);

    /// <summary>
    /// Retrieves the full file path for a stored process document attachment.
    /// </summary>
    Task<string?> GetFilePathAsync(int docEntry, int lineNumber, string fileName);

    /// <summary>
    /// Deletes the stored file for the given work order position document.
    /// </summary>
    Task DeleteAsync(int docEntry, int lineNumber, string fileName);
}
