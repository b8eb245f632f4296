using BeasBusiness.Models.QcOrder.QcOrderLine;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// QC order characteristic row aggregate.
    /// </summary>
    public interface IQcOrderLinesRepository
    {
        /// <summary>Returns all QC order characteristic rows.</summary>
        IQueryable<QcOrderLineDto> Get();

        /// <summary>
        /// Updates the user editable characteristic fields.
        /// </summary>
        Task<QcOrderLineDto> UpdateAsync(string? chargeId, int documentNumber, string? nodeId, int positionId, QcOrderLineUpdateDto changes, string currentUser);

        /// <summary>
        /// Writes the characteristic's definition fields.
        /// </summary>
        Task<QcOrderLineDto> UpdateDefinitionAsync(string? chargeId, int documentNumber, string? nodeId, int positionId, QcOrderLineDefinitionDto definition, string currentUser);
    }
}
