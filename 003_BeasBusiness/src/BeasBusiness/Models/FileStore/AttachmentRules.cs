using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.FileStore
{
    // The configured upload rules.
    public sealed record AttachmentRules(long MaxSizeBytes, bool AllowListed, string[] Extensions)
    {
        // True when a file with this extension may be attached. AllowListed:true -> it has to
        // be one of Extensions; otherwise -> it must not be one of Extensions.
        public bool Permits(string extension)
        {
            // The match is exact and case-sensitive, so callers must normalise the extension to
            // the same form as Extensions. For example, ".PDF" does not match "pdf".
            bool listed = Extensions.Contains(extension);
            return AllowListed ? listed : !listed;
        }

        // The single place that decides whether an upload of this extension may continue,
        // and the ready-made "why not" text for the error report. A file without an
        // extension is always rejected.
        public void EnsureAccepted(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                throw new ValidationException("The file has no extension. Attachments must have one, because it decides how the file is opened.");

            if (!Permits(extension))
                throw new ValidationException(AllowListed
                    ? $"File extension '{extension}' is not allowed. Allowed: {string.Join(", ", Extensions)}"
                    : $"File extension '{extension}' is blocked: executable file types cannot be attached.");
        }
        /// <summary>
        /// An allow list is sent as AllowedExtensions with an empty BlockedExtensions. A block list
        /// is sent as BlockedExtensions with AllowedExtensions set to null, so clients can tell the
        /// two modes apart.
        /// </summary>
        public FileStoreRulesDto ToDto() => new()
        {
            MaxSizeBytes = MaxSizeBytes,
            AllowedExtensions = AllowListed ? Extensions : null,
            BlockedExtensions = AllowListed ? Array.Empty<string>() : Extensions,
        };
    }

    public class FileStoreRulesDto
    {
        /// <summary>
        /// The size limit is carried here but is not enforced by EnsureAccepted.
        /// </summary>
        public long MaxSizeBytes { get; set; }

        // non-null iff allowListed:true: the only extensions that may be attached.
        public string[]? AllowedExtensions { get; set; }

        // Always present; with allowListed:false it is the list of forbidden extensions.
        public required string[] BlockedExtensions { get; set; }
    }
}
