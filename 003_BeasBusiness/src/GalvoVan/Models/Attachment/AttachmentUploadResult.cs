/*
 * Upload outcome for one file name; Conflict is true exactly when Stored is null.
 */
namespace BeasBusiness.Models.Attachment;

public record AttachmentUploadResult(string FileName, AttachmentDto? Stored)
{
    public bool Conflict => Stored is null;
}
