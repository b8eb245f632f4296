namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceDocumentsFileRepository
{
    /// <summary>
    /// Returns the name the file was stored under and the URL it is served under; the stored name may
    /// differ from the uploaded one.
    /// </summary>
    Task<(string UploadedFileName, string UploadedUrl)> UploadAsync(string aplatzId, string originalFileName, Stream stream);
    /// <summary>
    /// The fileName given here should be the stored name returned by the upload.
    /// </summary>
    Task<string> GetFilePathAsync(string aplatzId, string fileName);
    Task DeleteAsync(string aplatzId, string fileName);
}
