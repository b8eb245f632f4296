using BeasBusiness.Models.QcOrder.QcOrderTransfer;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for transferring completed QC orders to production reporting
/// (Übernahme).
/// </summary>
public interface IQcOrderTransferRepository
{
    /// <summary>
    /// Moves a completed QC order, given by its docEntry, into production reporting.
    /// </summary>
    Task<QcOrderTransferResultDto> TransferAsync(int docEntry, QcOrderTransferRequestDto request);
    Task<QcOrderTransferInfoDto> GetTransferInfoAsync(int docEntry);
    /// <summary>
    /// The rejected flag switches the proposal to the warehouse used for rejected quantity.
    /// </summary>
    Task<QcOrderWarehouseProposalDto> GetWarehouseProposalAsync(int docEntry, bool rejected);
}
