namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// File-backed reference-document header metadata of a work center
/// (<c>ODTR</c> rows — no EF mapping/DTO needed for these attachments).
/// </summary>
public interface IResourceDocumentsFileRepository
{
    /// <summary>Reads the FilePath of the attached document file
    /// (AttachPath + FileName).</summary>
    Task<string?> GetFilePathAsync(string aplatzId, string fileName);
}
