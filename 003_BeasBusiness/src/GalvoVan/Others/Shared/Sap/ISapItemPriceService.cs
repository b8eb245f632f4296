namespace BeasBusiness.Others.Shared.Sap;

/// <summary>
/// The SAP Business One price of an item for a business partner.
/// </summary>
public interface ISapItemPriceService
{
  /// <summary>
  /// The price of an item for one query.
  /// </summary>
  Task<SapItemPrice> GetAsync(SapItemPriceQuery query, CancellationToken ct = default);

  /// <summary>Prices many queries; the result list lines up with the input.</summary>
  Task<IReadOnlyList<SapItemPrice>> GetManyAsync(
    IReadOnlyList<SapItemPriceQuery> queries, CancellationToken ct = default);
}
