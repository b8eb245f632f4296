/*
 * Declares an attachment store: upload a file from a stream, then resolve its path, check it
 * exists or delete it by file name.
 */
using BeasBusiness.Models.Attachment;

namespace BeasBusiness.Services.Repositories.System;

public interface IAttachmentsRepository
{
	Task<AttachmentDto> UploadAsync(string originalFileName, Stream stream);
	Task<string?> GetFilePathAsync(string fileName);
	Task DeleteAsync(string fileName);
	Task<bool> ExistsAsync(string fileName);
}
