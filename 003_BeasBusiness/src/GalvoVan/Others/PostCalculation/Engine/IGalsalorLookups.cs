namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>
/// Read-only access to the master data the post-calculation reads
/// (prices, layer values, currency rates).
/// </summary>
internal interface IGalsalorLookups
{
  /// <summary>
  /// Price of <paramref name="quantity"/> for <paramref name="method"/>.
  /// </summary>
  Task<decimal> PriceAsync(string method, string itemCode, decimal quantity, string whsCode, CancellationToken ct);

  /// <summary>
  /// Layer value of a document position.
  /// </summary>
  Task<decimal?> LayerValueAsync(int transType, int docEntry, int lineNum, CancellationToken ct);

  /// <summary>Price of the last goods receipt.</summary>
  Task<decimal?> LastGoodsReceiptPriceAsync(string itemCode, CancellationToken ct);

  /// <summary>
  /// Last purchase price of an item.
  /// </summary>
  Task<decimal> LastPurchasePriceAsync(string itemCode, CancellationToken ct);

  /// <summary>
  /// Price of an issue position, or null when there is none.
  /// </summary>
  Task<decimal?> LastIssuePriceAsync(string itemCode, int docEntry, int lineNumber, int positionId, CancellationToken ct);

  /// <summary>
  /// The calculation schema's standard cost of <paramref name="itemCode"/>.
  /// </summary>
  Task<GalsalorStandardCost> StandardCostAsync(string calculationId, string itemCode, CancellationToken ct);

  /// <summary>
  /// One item group's overhead percent and surcharge. Null when there is none.
  /// </summary>
  Task<(decimal? OverheadPct, decimal? Surcharge, string? WhsCode)?> ItemGroupSurchargeAsync(string itemCode, CancellationToken ct);

  /// <summary>
  /// Exchange rate applicable to <c>(currency, date)</c>.
  /// </summary>
  Task<decimal> CurrencyRateAsync(string currency, DateTime? date, CancellationToken ct);

  /// <summary>
  /// Name of a price list.
  /// </summary>
  Task<string> PriceListNameAsync(string listNum, CancellationToken ct);

  /// <summary>
  /// Journal lines of one position.
  /// </summary>
  Task<IReadOnlyList<GalsalorJournalLine>> JournalLinesAsync(int docEntry, int lineNumber, CancellationToken ct);
}
