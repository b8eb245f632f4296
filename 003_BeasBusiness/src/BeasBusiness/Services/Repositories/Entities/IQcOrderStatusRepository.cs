using BeasBusiness.Models.QcOrder;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Status transitions of one QC order. Each one identifies the order by chargeId, documentNumber
/// and nodeId, any of which except documentNumber may be null, and returns the updated header.
/// </summary>
public interface IQcOrderStatusRepository
{
    /// <summary>
    /// Releases the order for execution.
    /// </summary>
    Task<QcOrderDto> ReleaseAsync(string? chargeId, int documentNumber, string? nodeId, string? currentUser);

    /// <summary>
    /// Closes the order.
    /// </summary>
    /// <param name="currentUser">
    /// The current user's code.
    /// </param>
    Task<QcOrderDto> CloseAsync(string? chargeId, int documentNumber, string? nodeId, string? currentUser);

    /// <summary>
    /// Records that the order has been printed.
    /// </summary>
    Task<QcOrderDto> MarkPrintedAsync(string? chargeId, int documentNumber, string? nodeId);
}
