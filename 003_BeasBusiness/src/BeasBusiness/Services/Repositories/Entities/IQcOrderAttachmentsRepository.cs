using BeasBusiness.Models.QcOrder.QcOrderAttachment;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// QC order attachments aggregate. Each attachment is stored as a file beneath the file store directory.
    /// </summary>
    public interface IQcOrderAttachmentsRepository
    {
        /// <summary>
        /// Loads one attachment header by its identity.
        /// Returns null when the attachment does not exist.
        /// </summary>
        Task<QcOrderAttachmentDto?> GetByKeyAsync(string? chargeId, int documentNumber, string nodeId, int positionId, int lineId);

        /// <summary>
        /// Stores a new file and creates the attachment header.
        /// </summary>
        Task<QcOrderAttachmentDto> CreateFromUploadAsync(string? chargeId, int documentNumber, string? nodeId, string? description, string? category, string originalFileName, Stream content, string currentUser);

        /// <summary>
        /// Updates the user editable fields (description, category) of one attachment header.
        /// Returns null when the attachment does not exist.
        /// </summary>
        Task<QcOrderAttachmentDto?> UpdateAsync(string? chargeId, int documentNumber, string? nodeId, int positionId, int lineId, string? description, string? category, string currentUser);

        /// <summary>
        /// Deletes one attachment together with its physical file.
        /// </summary>
        Task DeleteAsync(string? chargeId, int documentNumber, string? nodeId, int positionId, int lineId);

        /// <summary>
        /// Resolves the absolute path of the physical attachment file, used by the download endpoint.
        /// Returns null when the attachment does not exist.
        /// </summary>
        Task<string?> GetFilePathAsync(string? chargeId, int documentNumber, string? nodeId, int positionId, int lineId);

        /// <summary>
        /// Resolves the file store base directory.
        /// </summary>
        Task<string> ResolveStorageRootAsync();
    }
}
