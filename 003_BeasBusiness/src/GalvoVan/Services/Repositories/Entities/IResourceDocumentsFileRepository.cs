namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceDocumentsFileRepository
{
    /// <summary>
    /// Returns the name the caller uploaded and the name the file was stored under; the two may
    /// differ.
    /// </summary>
    Task<(string OriginalName, string Stored)> UploadAsync(string aplatzId, string originalFileName, Stream stream);
    /// <summary>
    /// The fileName given here should be the stored name returned by the upload.
    /// </summary>
    Task<string> GetFilePathAsync(string aplatzId, string fileName);
    Task DeleteAsync(string aplatzId, string fileName);
}
