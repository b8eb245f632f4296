using BeasBusiness.Models.Batch;
using BeasBusiness.Models.QcOrder.QcOrderBatchOption;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Keyed by absEntry. This repository exposes the QC order batch DTO, not the Batch model.
/// </summary>
public interface IBatchesRepository
{
  IQueryable<QcOrderBatchDto> Get();
  /// <summary>
  /// Null when no batch has this absEntry.
  /// </summary>
  Task<QcOrderBatchDto?> GetByKeyAsync(int absEntry);

  /// <summary>Updates the batch extensions.</summary>
  Task<QcOrderBatchDto?> UpdateAsync(int absEntry, QcOrderBatchDto dto);

  /// <summary>Updates the general master-data columns.</summary>
  Task<QcOrderBatchDto?> UpdateMasterDataAsync(int absEntry, QcOrderBatchDto dto);

  /// <summary>The warehouses that hold a batch.</summary>
  Task<List<BeasBusiness.Models.Batch.BatchWarehouseDto>> GetWarehousesAsync(int absEntry);
}
