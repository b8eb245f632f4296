using BeasBusiness.Models.System.SapAttachments;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// File-system access to SAP attachment files.
/// </summary>
public interface ISapAttachmentsRepository
{
	/// <summary>
	/// Resolves an OATC.FileName value to its absolute file-system path. The caller
	/// supplies the bare basename — subdirectory paths (containing '/' or '\') and
	/// traversal sequences (..) are rejected. Returns null when the file doesn't
	/// exist in the configured root directory.
	/// </summary>
	Task<string?> GetFilePathAsync(string absolutePath);

	/// <summary>
	/// The upload outcome comes back in a result object.
	/// </summary>
	Task<SapAttachmentUploadResult> UploadAsync(string originalFileName, Stream stream);
}
