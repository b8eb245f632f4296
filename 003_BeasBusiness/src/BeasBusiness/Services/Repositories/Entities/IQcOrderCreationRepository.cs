using BeasBusiness.Models.QcOrder.QcOrderCreation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Creates QC orders from batch entries, blocked batches, inventory documents and manual requests.
/// </summary>
public partial interface IQcOrderCreationRepository
{
    /// <summary>Creates one QC order for one batch entry.</summary>
    Task<QcOrderFromBatchResultDto> CreateFromBatchAsync(QcOrderFromBatchRequestDto request, string currentUser);

    /// <summary>Creates QC orders for blocked batches lacking one.</summary>
    Task<QcOrdersFromBlockedBatchesResultDto> CreateForBlockedBatchesAsync(string currentUser, Func<Exception, string> describeRefusal);

    /// <summary>
    /// Registers one manual QC order request.
    /// </summary>
    Task<QcOrderFromBatchResultDto> CreateManualAsync(QcOrderManualRequestDto request, string currentUser);

    /// <summary>
    /// Reports which inspection plans would apply to a batch entry.
    /// </summary>
    Task<QcOrderPlanProposalDto> FindPlanProposalAsync(string itemCode, string cardCode, string whsCode, decimal quantity, string? version);

    /// <summary>Reads the current on-hand quantity of one batch in a warehouse.</summary>
    Task<QcOrderAvailableQuantityDto> GetAvailableQuantityAsync(string itemCode, string whsCode, string distNumber);

    /// <summary>
    /// Creates QC orders from an inventory document. It returns its own result type rather than a
    /// DTO shared with the batch-based creation methods.
    /// </summary>
    Task<QcOrderFromInventoryDocumentResult> CreateFromInventoryDocumentAsync(QcOrderFromInventoryDocumentRequest request, string currentUser);

    /// <summary>
    /// Checks, without creating anything, whether a document line of the given order type and
    /// document date would produce a QC order.
    /// </summary>
    Task<bool> WouldCreateOrderForDocumentLineAsync(string orderType, DateTime documentDate, QcOrderInventoryDocumentLine line);

    /// <summary>
    /// Adds a sample to the QC order identified by chargeId and documentNumber. chargeId may be
    /// null. No nodeId is taken, unlike the status and header methods.
    /// </summary>
    Task<QcSampleCreatedDto> AddSampleAsync(string? chargeId, int documentNumber, string currentUser);
}
