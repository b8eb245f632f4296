using BeasBusiness.Models.QcBatchToVerify;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Ansicht der zu prüfenden Chargen. Read-only.
    /// </summary>
    public interface IQcBatchesToVerifyRepository
    {
        /// <summary>
        /// Liefert die zu prüfenden Chargen.
        /// </summary>
        IQueryable<QcBatchToVerifyDto> Get();
    }
}
