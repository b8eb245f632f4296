using BeasBusiness.Models.QcOrder.QcOrderQualityEvolution;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Read aggregate for the QC order's "Quality evolution" tab.
    /// </summary>
    public interface IQcOrderQualityEvolutionRepository
    {
        /// <summary>
        /// Loads the quality evolution grid of one QC order.
        /// </summary>
        Task<QcOrderQualityEvolutionDto> GetAsync(int docEntry);
    }
}
