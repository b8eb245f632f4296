using BeasBusiness.Models.QcExpiringBatch;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Sperrt Chargen, deren Verfallsdatum innerhalb der angegebenen Tage liegt.
    /// </summary>
    public interface IQcExpiringBatchesRepository
    {
        /// <summary>
        /// Sperrt alle Chargen mit Verfallsdatum vor heute plus <paramref name="days"/>.
        /// </summary>
        Task<QcExpiringBatchBlockResultDto> BlockAsync(int days);
    }
}
