using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.ProductionRequest;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat Produktionsanforderungen.
    /// </summary>
    public interface IProductionRequestsRepository
    {
        /// <summary>
        /// Liefert die Produktionsanforderungen.
        /// </summary>
        IQueryable<MrpOrderDto> Get();

        /// <summary>
        /// Liefert eine Produktionsanforderung anhand der Id. Unbekannte Schlüssel liefern null.
        /// </summary>
        Task<MrpOrderDto?> GetByKeyAsync(int id);

        /// <summary>
        /// Ändert eine Produktionsanforderung.
        /// </summary>
        Task<MrpOrderDto?> UpdateAsync(int id, ProductionRequestUpdateDto dto, string currentUser);

        /// <summary>
        /// Löscht eine Produktionsanforderung.
        /// </summary>
        Task DeleteAsync(int id);

        /// <summary>
        /// Prüft, ob Produktionsanforderungen zusammengeführt werden können.
        /// </summary>
        Task<ProductionRequestMergeCheckDto> CheckMergeAsync(CancellationToken ct = default);

        /// <summary>
        /// Legt Arbeitsaufträge aus Produktionsanforderungen an.
        /// </summary>
        Task<ProductionRequestWorkOrdersResultDto> CreateWorkOrdersAsync(ProductionRequestWorkOrdersRequestDto request, CancellationToken ct = default);

        /// <summary>
        /// Legt einen verknüpften Arbeitsauftrag aus den angegebenen Produktionsanforderungen an.
        /// </summary>
        Task<ProductionRequestWorkOrdersResultDto> CreateLinkedSplitOrderAsync(IReadOnlyList<int> ids, CancellationToken ct = default);

        /// <summary>
        /// Liefert die Nummer eines bereits mit dem Basisbeleg verknüpften Auftrags oder
        /// null, wenn keiner besteht.
        /// </summary>
        Task<string?> LinkedOrderNumberInUseAsync(string baseType, int? baseDocEntry, int? baseLine, CancellationToken ct = default);
    }
}
