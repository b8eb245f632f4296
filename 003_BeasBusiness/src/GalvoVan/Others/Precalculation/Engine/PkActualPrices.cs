namespace BeasBusiness.Others.Precalculation.Engine;

/// <summary>
/// Actual prices for the cost roll-up of direct-material lines. A table of requests (article,
/// valuation parameters, warehouse, quantity, customer) → price is preloaded per run and looked
/// up per stock line; requests without an entry are queued as missing until a price is set.
/// </summary>
internal sealed class PkActualPrices
{
    private readonly Dictionary<Request, decimal> prices = [];
    private readonly HashSet<Request> missing = [];

    /// <summary>
    /// A price query: an article, its valuation and second parameters, the warehouse, the quantity,
    /// the customer (empty = the basic price) and whether the customer's agreements are checked.
    /// </summary>
    internal readonly record struct Request(string ItemCode, string Valuation, string Valuation2, string WarehouseCode, decimal Quantity, string CardCode = "", bool CheckAgreement = false);

    /// <summary>
    /// The price for the normalised request — trimmed codes, quantity rounded to six decimal places;
    /// agreements are only checked when a customer is given. Queues the request when the table has
    /// no entry and returns zero.
    /// </summary>
    public decimal Get(string itemCode, string valuation, string valuation2, string warehouseCode, decimal quantity, string? cardCode = null, bool checkAgreement = false)
    {
        string customer = (cardCode ?? "").Trim();
        // Codes are trimmed and the quantity is rounded so that requests that differ only in
        // spacing or in digits past the sixth place share one table entry. The agreement flag is
        // kept only when a customer is given.
        var request = new Request((itemCode ?? "").Trim(), valuation.Trim(), valuation2.Trim(), (warehouseCode ?? "").Trim(), Math.Round(quantity, 6, System.MidpointRounding.AwayFromZero), customer, customer.Length > 0 & checkAgreement);
        // An empty article code is never queued and always prices at zero.
        if(request.ItemCode.Length == 0)
            return 0M;
        if(prices.TryGetValue(request, out decimal price))
            return price;
        // The queue is a set, so asking again for the same missing request adds nothing.
        missing.Add(request);
        return 0M;
    }

    /// <summary>
    /// The queued requests without a price yet.
    /// </summary>
    public IReadOnlyCollection<Request> Missing => missing;

    public void Set(Request request, decimal price)
    {
        // The request must already be normalised the way Get builds it; otherwise Get will not
        // find this entry.
        prices[request] = price;
        missing.Remove(request);
    }
}
