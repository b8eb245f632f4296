using BeasBusiness.Models.QcOrder.QcOrderTransfer;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Transfers QC orders into their follow-up documents.
    /// </summary>
    public interface IQcOrderTransferRepository
    {
        /// <summary>
        /// Transfers a QC order, identified by docEntry, into follow-up documents as described by
        /// the request. TransferDocumentAsync handles a single document. GetTransferLinesAsync
        /// reports the remaining quantities a request can refer to.
        /// </summary>
        Task<QcOrderTransferResultDto> TransferAsync(int docEntry, QcOrderTransferRequestDto request);

        /// <summary>
        /// Transfers a single follow-up document.
        /// </summary>
        Task<QcOrderTransferDocumentResultDto> TransferDocumentAsync(int docEntry, QcOrderTransferDocumentRequestDto request);

        /// <summary>
        /// Books the finished transfer of a QC order.
        /// </summary>
        Task<QcOrderTransferBookingDto> BookFinishedTransferAsync(int docEntry);

        /// <summary>
        /// Lists all transferable lines with their remaining quantity.
        /// </summary>
        Task<List<QcOrderTransferLineDto>> GetTransferLinesAsync(int docEntry);

        /// <summary>
        /// Returns the information needed by the transfer dialog.
        /// </summary>
        Task<QcOrderTransferInfoDto> GetTransferInfoAsync(int docEntry);

        /// <summary>
        /// Lists every document already created for a QC order.
        /// </summary>
        Task<List<QcOrderTransferExistingDocumentDto>> GetExistingDocumentsAsync(int docEntry);

        /// <summary>Read only follow-up warehouse proposal for all transfer lines.</summary>
        Task<QcOrderWarehouseProposalDto> GetWarehouseProposalAsync(int docEntry, bool rejected);
    }
}
