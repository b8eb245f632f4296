using BeasBusiness.Models.QcOrder;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// QC order header aggregate.
    /// </summary>
    public interface IQcOrdersRepository
    {
        /// <summary>Returns all QC order headers.</summary>
        IQueryable<QcOrderDto> Get();

        /// <summary>Returns the QC order header with the requested keys, otherwise null.</summary>
        Task<QcOrderDto?> GetByKeyAsync(string? chargeId, int documentNumber, string? nodeId);

        /// <summary>
        /// Looks up a header by docEntry instead of the three-part key. Returns null when it is not
        /// found.
        /// </summary>
        Task<QcOrderDto?> GetByDocEntryAsync(int docEntry);

        /// <summary>
        /// Resolves the three-part key from a docEntry so that key-based methods such as
        /// UpdateAsync and DeleteAsync can be called. Returns null when the order does not exist.
        /// </summary>
        Task<QcOrderKey?> FindKeyAsync(int docEntry);

        /// <summary>Updates the user editable fields of a QC order header; the key fields cannot be changed.</summary>
        Task<QcOrderDto?> UpdateAsync(string? chargeId, int documentNumber, string? nodeId, QcOrderDto dto, string currentUser);

        /// <summary>
        /// Deletes a QC order header.
        /// </summary>
        Task DeleteAsync(string? chargeId, int documentNumber, string? nodeId);

        /// <summary>Locks or releases the order's batch in SAP and returns the order read back.</summary>
        Task<QcOrderDto> SetBatchBlockedAsync(string chargeId, int documentNumber, string nodeId, bool blocked);
    }
}
