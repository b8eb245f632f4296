/*
 * Describes one stored attachment: its file name, its name as uploaded, a URL, its size in bytes
 * and the upload time.
 */
namespace BeasBusiness.Models.Attachment;

public class AttachmentDto
{
    public required string FileName { get; set; }

    public required string OriginalName { get; set; }

    public required string Url { get; set; }

    public long SizeBytes { get; set; }

    public DateTime UploadedAt { get; set; }
}
