/*
 * Manages QC order attachments addressed by charge id, document number and node id, plus position
 * and line id for a single file. Creation takes an upload stream and original file name but no
 * position or line id, so the returned DTO carries the new key.
 */
using BeasBusiness.Models.QcOrder.QcOrderAttachment;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IQcOrderAttachmentsRepository
{
    Task<QcOrderAttachmentDto?> GetByKeyAsync(string chargeId, int documentNumber, string nodeId, int positionId, int lineId);
    Task<QcOrderAttachmentDto> CreateFromUploadAsync(string chargeId, int documentNumber, string nodeId, string description, string category, string originalFileName, Stream content, string currentUser);
    Task<QcOrderAttachmentDto> UpdateAsync(string chargeId, int documentNumber, string nodeId, int positionId, int lineId, string description, string category, string currentUser);
    Task DeleteAsync(string chargeId, int documentNumber, string nodeId, int positionId, int lineId);
    Task<string> GetFilePathAsync(string chargeId, int documentNumber, string nodeId, int positionId, int lineId);
    Task<string> ResolveStorageRootAsync();
}
