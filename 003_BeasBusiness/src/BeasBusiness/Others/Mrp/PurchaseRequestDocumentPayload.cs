using System.Globalization;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.PurchaseRequest;

namespace BeasBusiness.Others.Mrp;

/// <summary>
/// Shapes the request body of a purchase document built from planned purchase requests.<br/>
/// Blank texts are left out as null, and only positive codes are sent.
/// </summary>
internal static class PurchaseRequestDocumentPayload
{
    /// <summary>
    /// Every document carries the type code and station stamps below, whichever kind it becomes.
    /// </summary>
    internal const string DocumentType = "PM";
    internal const string Station = "WEB";

    /// <summary>The base-type tag every planned line carries.</summary>
    internal const string RequestBaseType = "pr";

    /// <summary>The PurchaseOrder object type; a draft carries it as its DocObjectCode.</summary>
    internal const int PurchaseOrderObjectType = 22;

    /// <summary>The document currency while a supplier sells in more than one.</summary>
    private const string MultiCurrency = "##";

    /// <summary>Marks a line following a manufacturing order.</summary>
    private const string WorkOrderBaseType = "F";

    /// <summary>Marks a request whose price is gross.</summary>
    private const string GrossPrice = "Y";
    /// <summary>
    /// A salesperson code of -1 is sent as null, so the service applies no salesperson.
    /// </summary>
    private const int NoSalesPerson = -1;
    /// <summary>
    /// Longer version texts are cut to this many characters before they are sent.
    /// </summary>
    private const int VersionLength = 20;

    /// <summary>The decimal places of a purchase quantity.</summary>
    private const int QuantityDecimals = 6;

    /// <summary>
    /// Dates are sent as invariant ISO dates, for example 2024-03-05, whatever the server culture.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd";

    /// <summary>
    /// An undefined kind throws rather than posting to an unknown resource.
    /// </summary>
    internal static string Resource(PurchaseDocumentKind kind) => kind switch
    {
        PurchaseDocumentKind.PurchaseOrder => "PurchaseOrders",
        PurchaseDocumentKind.Draft => "Drafts",
        PurchaseDocumentKind.Quotation => "PurchaseQuotations",
        PurchaseDocumentKind.PurchaseRequest => "PurchaseRequests",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
    };

    /// <summary>
    /// The requests must not be empty: Min over an empty list throws, and the first request
    /// supplies the supplier code. All requests are taken to share that supplier.
    /// </summary>
    internal static SapPurchaseDocumentDto Build(
        PurchaseDocumentKind kind,
        IReadOnlyList<MrpOrderDB> requests,
        IReadOnlyDictionary<string, decimal> numInBuyByItem,
        PurchaseDocumentHeaderDto header,
        PurchaseDocumentDefaults defaults,
        DateTime today)
    {
        // The lines follow the requests' ids.
        var orderedRequests = requests.OrderBy(r => r.Id).ToList();

        // The due date is the earliest delivery date of the requests, or today when none has one.
        var documentDate = orderedRequests.Min(r => r.DeliveryDate) ?? today;

        // A quotation sends required quantities and dates instead of quantities and ship dates. A
        // purchase request has no header supplier or currency and names the vendor on each line.
        var quotation = kind == PurchaseDocumentKind.Quotation;
        var purchaseRequest = kind == PurchaseDocumentKind.PurchaseRequest;

        // A draft is marked with the purchase order object type so that it becomes a purchase
        // order draft.
        return new SapPurchaseDocumentDto
        {
            CardCode = purchaseRequest ? null : orderedRequests[0].CardCode.Trim(),
            DocDate = Date(today),
            DocDueDate = Date(documentDate),
            RequriedDate = quotation || purchaseRequest ? Date(documentDate) : null,
            DocCurrency = purchaseRequest ? null : DocumentCurrency(defaults.SupplierCurrency, defaults.MainCurrency),

            ContactPersonCode = header.ContactPersonCode is > 0 ? header.ContactPersonCode : null,
            NumAtCard = Text(header.NumAtCard),
            SalesPersonCode = header.SalesPersonCode is not null and not NoSalesPerson ? header.SalesPersonCode : null,
            TransportationCode = header.TransportationCode is > 0 ? header.TransportationCode : null,
            Comments = Text(header.Comments),
            Address = Text(header.Address),
            BPL_IDAssignedToInvoice = defaults.MultipleBranches && defaults.BranchId is > 0 ? defaults.BranchId : null,
            OpeningRemarks = Text(header.OpeningRemarks),
            ClosingRemarks = Text(header.ClosingRemarks),

            DocObjectCode = kind == PurchaseDocumentKind.Draft ? PurchaseOrderObjectType : null,

            U_beas_type = DocumentType,
            U_beas_station = Station,
            U_beas_version = Truncate(defaults.Version, VersionLength),

            DocumentLines = orderedRequests
                .Select(request => Line(request,
                    NumInBuy(numInBuyByItem, request.ItemCode),
                    quotation,
                    purchaseRequest))
                .ToList()
        };
    }

    /// <summary>
    /// The stored quantity in purchasing units, rounded to six decimals. A missing quantity counts
    /// as zero, and a conversion factor that is not positive counts as one.
    /// </summary>
    internal static decimal PurchaseUnits(
        decimal? storedQuantity,
        decimal numInBuy)
        => Math.Round((storedQuantity ?? 0) / (numInBuy > 0 ? numInBuy : 1), QuantityDecimals);

    /// <summary>
    /// Either the net unit price or the gross price after VAT is set, never both. A quotation
    /// carries neither.
    /// </summary>
    private static SapPurchaseDocumentLineDto Line(
        MrpOrderDB request,
        decimal numInBuy,
        bool quotation,
        bool purchaseRequest)
    {
        // For example, 120 stored units with 12 per purchasing unit give 10 purchasing units.
        var purchaseQuantity = PurchaseUnits(request.Quantity, numInBuy);
        // A request without a delivery date sends its line dates as null, not today.
        var date = request.DeliveryDate is { } delivery ? Date(delivery) : null;
        // Flags are compared after trimming, because stored codes may carry padding.
        var grossPrice = request.IsGrossPrice?.Trim() == GrossPrice;
        // Only lines following a manufacturing order carry the order, position and sub-position
        // links; the others send null.
        var workOrder = request.BaseType?.Trim() == WorkOrderBaseType;

        return new SapPurchaseDocumentLineDto
        {
            ItemCode = request.ItemCode.Trim(),
            WarehouseCode = Text(request.WhsCode),
            LineVendor = purchaseRequest ? Text(request.CardCode)?.Trim() : null,
            Quantity = quotation ? null : purchaseQuantity,
            ShipDate = quotation || purchaseRequest ? null : date,
            RequiredQuantity = quotation ? purchaseQuantity : null,
            RequiredDate = quotation || purchaseRequest ? date : null,
            UnitPrice = quotation || grossPrice ? null : request.Price,
            PriceAfterVAT = !quotation && grossPrice ? request.Price : null,
            Currency = Text(request.Currency),
            AgreementNo = request.BlanketAgreementNo is > 0 ? request.BlanketAgreementNo : null,
            CostingCode = Text(request.ProfitCenter),
            ProjectCode = Text(request.Project),
            FreeText = Text(request.Info),
            Width1 = request.Width,
            Height1 = request.Height,
            Lengh1 = request.Length,

            U_beas_basedocentry = request.Id,
            U_beas_basetype = RequestBaseType,
            U_belnrid = workOrder ? request.BaseDocEntry : null,
            U_belposid = workOrder ? request.BaseLine : null,
            U_posid = workOrder ? request.BaseLine2 : null,

            U_beas_ver = Text(request.Version),
            U_beas_znr = Text(request.DrawingNumber),
            U_beas_prjuid = request.ProjectUid is > 0 ? request.ProjectUid : null
        };
    }

    /// <summary>
    /// The supplier's currency, or the main currency when the supplier has none or trades in several.
    /// </summary>
    private static string? DocumentCurrency(string? supplierCurrency, string? mainCurrency)
    {
        // A blank supplier currency counts as none, so it falls back to the main currency.
        var currency = Text(supplierCurrency)?.Trim();

        // The multi-currency marker is never sent as a document currency.
        return currency is null or MultiCurrency ? Text(mainCurrency)?.Trim() : currency;
    }

    /// <summary>The item's purchasing unit conversion; unknown items count as one unit.</summary>
    private static decimal NumInBuy(
        IReadOnlyDictionary<string, decimal> numInBuyByItem,
        string? itemCode)
        => itemCode is not null && numInBuyByItem.TryGetValue(itemCode, out var numInBuy)
            ? numInBuy : 1;

    /// <summary>
    /// The time of day is dropped; only the calendar date is sent.
    /// </summary>
    private static string Date(DateTime date) => date.ToString(DateFormat, CultureInfo.InvariantCulture);

    /// <summary>Blank texts are sent as null, not as empty strings.</summary>
    private static string? Text(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;

    /// <summary>Cuts a text to the given length.</summary>
    private static string? Truncate(string? value, int length)
        => Text(value) is { } text && text.Length > length ? text[..length] : Text(value);
}

/// <summary>
/// The supplier's currency, the company's main currency, the optional branch and the add-on
/// version a purchase document is built with.
/// </summary>
internal sealed record PurchaseDocumentDefaults(
    string? SupplierCurrency,
    string? MainCurrency,
    bool MultipleBranches,
    int? BranchId,
    string Version);
