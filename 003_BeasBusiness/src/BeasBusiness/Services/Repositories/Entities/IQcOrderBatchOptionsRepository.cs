using BeasBusiness.Models.QcOrder.QcOrderBatchOption;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Batch availability, blocked status and editable batch valuation columns of a QC order.</summary>
public interface IQcOrderBatchOptionsRepository
{
    /// <summary>Loads one QC order's available batches and those currently blocked.</summary>
    Task<List<QcOrderBatchOptionDto>> GetAsync(int docEntry);

    /// <summary>Blocks/releases exactly the supplied batch DistNumbers for one QC order.</summary>
    Task<QcOrderBatchStatusResultDto> SetBlockedAsync(int docEntry, IReadOnlyCollection<string> distNumbers, bool blocked);

    /// <summary>Releases every blocked batch serving the supplied QC order.</summary>
    Task<QcOrderBatchStatusResultDto> ReleaseAllAsync(int docEntry);

    /// <summary>Loads one batch's editable valuation columns.</summary>
    Task<QcOrderBatchDto?> GetBatchAsync(int docEntry, int absEntry);

    /// <summary>
    /// Saves the editable batch valuation columns.
    /// </summary>
    Task<QcOrderBatchDto?> UpdateBatchAsync(int docEntry, int absEntry, QcOrderBatchDto dto);
}
