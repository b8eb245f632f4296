using BeasBusiness.Models.Item.PriceList;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat Preislisten.
    /// </summary>
    public interface IPriceListsRepository
    {
        /// <summary>Liefert die Preislisten-Kopfzeilen.</summary>
        IQueryable<PriceListDto> Get();

        /// <summary>Liefert eine Preisliste. Bei unbekanntem Schlüssel wird null zurückgegeben.</summary>
        Task<PriceListDto?> GetByKeyAsync(int listNum);
    }
}
