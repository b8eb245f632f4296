using BeasBusiness.Models.QcOrder.QcOrderCreation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Contract for deciding whether a QC work order should be created for a document line
/// and for creating idempotent inspection QC work orders from document-line source data.
/// </summary>
public partial interface IQcOrderCreationRepository
{
    /// <summary>
    /// Creates inspection QC work orders for the supplied document and lines when QC applies.
    /// </summary>
    /// <param name="CompanyId">Tenant context.</param>
    /// <param name="DocumentId">Document identifier, such as a purchase document.</param>
    /// <param name="Request">Optional lines and shared source defaults.</param>
    /// <returns>Only orders newly created by this call; existing orders are returned as statuses.</returns>
    Task<List<QcOrderCreatedFromDocument>> CreateQcOrdersFromDocumentLinesAsync(
        int CompanyId,
        int DocumentId,
        QcOrderCreationFromDocumentRequest? Request);
}
