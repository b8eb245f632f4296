using BeasBusiness.Models.PurchaseRequest;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat Einkaufsanforderung.
    /// </summary>
    public interface IPurchaseRequestsRepository
    {
        /// <summary>
        /// Liefert den Anforderungsbestand als IQueryable.
        /// </summary>
        IQueryable<PurchaseRequestDto> Get();

        /// <summary>
        /// Liefert den <see cref="PurchaseRequestDto"/> anhand seines Schlüssels, oder <see langword="null"/>
        /// falls keine Anforderung existiert.
        /// </summary>
        Task<PurchaseRequestDto?> GetByKeyAsync(int id);

        /// <summary>
        /// Legt eine neue Anforderung an.
        /// </summary>
        Task<PurchaseRequestDto> CreateAsync(PurchaseRequestCreateDto dto, string currentUser);

        /// <summary>
        /// Ändert eine Anforderung.
        /// </summary>
        Task<PurchaseRequestDto?> UpdateAsync(int id, PurchaseRequestUpdateDto dto, string currentUser);

        /// <summary>
        /// Löscht eine Einkaufsanforderung.
        /// </summary>
        Task DeleteAsync(int id);

        /// <summary>
        /// Liefert die Lieferanten der Anforderungen der angegebenen Anforderer.
        /// </summary>
        Task<IReadOnlyList<PurchaseRequestSupplierDto>> GetSuppliersAsync(IReadOnlyCollection<string> requestedBy, bool includeClosed, CancellationToken ct = default);

        /// <summary>
        /// Liefert die Kopfvorgaben einer neuen Anforderung.
        /// </summary>
        Task<PurchaseRequestHeaderDefaultsDto> GetHeaderDefaultsAsync(string cardCode, string warehouseCode, CancellationToken ct = default);

        /// <summary>
        /// Liefert die Bestellzeilen zu einer Anforderung.
        /// </summary>
        Task<IReadOnlyList<PurchaseRequestOrderLineDto>> GetOrdersAsync(int id, CancellationToken ct = default);

        /// <summary>
        /// Liefert die letzten Preise zu einer Anforderung.
        /// </summary>
        Task<IReadOnlyList<PurchaseRequestLastPriceDto>> GetLastPricesAsync(int id, CancellationToken ct = default);

        /// <summary>
        /// Liefert die Vertriebsmitarbeiter.
        /// </summary>
        Task<IReadOnlyList<PurchaseRequestSalesPersonDto>> GetSalesPersonsAsync(CancellationToken ct = default);

        /// <summary>
        /// Legt Einkaufsbelege aus Einkaufsanforderungen an.
        /// </summary>
        Task<PurchaseDocumentResultDto> CreateDocumentAsync(PurchaseDocumentRequestDto request, string currentUser, CancellationToken ct = default);
    }
}
