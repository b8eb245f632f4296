/*
 * Serves the purchase-request screen from the MRP order table: it lists, creates, edits and
 * deletes requests, supplies header defaults and purchase history, and turns a set of ticked
 * requests into one SAP document. Reads are composable queries built on Requests(), which hides
 * type F rows. Get() joins each row to its item, its supplier and the newest purchase order,
 * draft, quotation or SAP purchase request whose lines point back at it. Quantities are stored in
 * inventory units and shown in purchase units through the item's conversion factor, which falls
 * back to 1. CreateDocumentAsync checks, builds the payload, claims the rows, posts through the
 * SAP client and only then closes the requests.
 */
using System.Data;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Mrp;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Models.ContactPerson;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.PostingPeriod;
using BeasBusiness.Models.PurchaseDraft;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.PurchaseQuotation;
using BeasBusiness.Models.PurchaseRequest;
using BeasBusiness.Models.SalesPerson;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.PurchaseRequests;

/// <summary>
/// Reads purchase requests and turns ticked rows into SAP documents.
/// </summary>
public partial class PurchaseRequestsService(
    BeasDbContext beasContext,
    ISapServiceLayerClient sapClient,
    ISapItemPriceService itemPrices,
    TimeProvider timeProvider,
    ILogger<PurchaseRequestsService> logger) : IPurchaseRequestsRepository
{
    // B is a purchase request; F is never listed, edited or closed here.
    private const string ProductionRequestType = "F";
    private const string PurchaseRequestType = "B";

    /// <summary>
    /// Written by CloseAsync. IsOpen treats only null and 0 as open, so this value and any other
    /// non-zero status count as closed.
    /// </summary>
    private const int ClosedStatus = 1;

    // Object type a draft carries when it is a purchase order.
    private const string PurchaseOrderDraftType = "22";

    /// <summary>
    /// Flags are stored as text. The same pair serves IsGrossPrice, PurchaseItem, sales person
    /// Active, the company switches and PeriodStatus.
    /// </summary>
    private const string Yes = "Y";
    private const string No = "N";

    /// <summary>Decimals a purchase quantity is rounded to.</summary>
    private const int QuantityDecimals = 6;

    /// <summary>
    /// Handed to MrpOrderClaim.TakeAsync in CreateDocumentAsync; internal so other code in the
    /// assembly can refer to the same text.
    /// </summary>
    internal const string ClaimRefusedMessage =
            "Another user is turning or has turned one of the selected purchase requests into a document; refresh the list.";

    /// <summary>
    /// Caps how many history lines GetOrdersAsync returns, taken after the newest-first sort.
    /// </summary>
    private const int MaxOrderLines = 200;

    /// <summary>
    /// Used by NetUnitPrice to round the discounted unit price.
    /// </summary>
    private const int PriceDecimals = 6;

    /// <summary>
    /// Every listed request with its item's purchase units and the document it was turned into:
    /// a purchase order first, then a draft, a quotation and an SAP purchase request.
    /// </summary>
    public IQueryable<PurchaseRequestDto> Get()
    {
        // Nothing is read here. Each query is only built, then folded into the returned query, so
        // the whole listing becomes one composed database query.
        var orders = PurchaseOrderDocuments();
        var drafts = DraftDocuments();
        var quotations = QuotationDocuments();
        var sapRequests = SapPurchaseRequestDocuments();
        // DefaultIfEmpty makes the item and supplier lookups left joins. A request whose item or
        // card code matches no row is still listed, with null names and units and a factor of 1.
        return from o in Requests().AsNoTracking()
               from i in beasContext.Items.AsNoTracking().Where(i => i.ItemCode == o.ItemCode).DefaultIfEmpty()
               from p in beasContext.BusinessPartners.AsNoTracking().Where(p => p.CardCode == o.CardCode).DefaultIfEmpty()
               let poEntry = orders.Where(d => d.RequestId == o.Id).Select(d => d.DocEntry).FirstOrDefault()
               let poNum = orders.Where(d => d.RequestId == o.Id).Select(d => d.DocNum).FirstOrDefault()
               let drEntry = drafts.Where(d => d.RequestId == o.Id).Select(d => d.DocEntry).FirstOrDefault()
               let drNum = drafts.Where(d => d.RequestId == o.Id).Select(d => d.DocNum).FirstOrDefault()
               let quEntry = quotations.Where(d => d.RequestId == o.Id).Select(d => d.DocEntry).FirstOrDefault()
               let quNum = quotations.Where(d => d.RequestId == o.Id).Select(d => d.DocNum).FirstOrDefault()
               let prEntry = sapRequests.Where(d => d.RequestId == o.Id).Select(d => d.DocEntry).FirstOrDefault()
               let prNum = sapRequests.Where(d => d.RequestId == o.Id).Select(d => d.DocNum).FirstOrDefault()
               // The stored quantity is in inventory units; the purchase quantity divides it by the
               // item's units per purchase unit, a missing or non-positive factor counting as 1.
               let numInBuy = i != null && i.PurchaseConversionFactor > 0 ? i.PurchaseConversionFactor!.Value : 1m
               select new PurchaseRequestDto
               {
                   // The document columns follow a fixed precedence: purchase order, then draft,
                   // then quotation, then SAP purchase request. For example, a request with both a
                   // quotation and a purchase order shows the order's kind, entry and number.
                   // DocumentNumber takes its number from the same kind that DocumentEntry came
                   // from.
                   Id = o.Id,
                   ItemCode = o.ItemCode ?? "",
                   ItemName = i != null ? i.ItemName : null,
                   OrderType = "PURCHASE",
                   Typ = o.Typ,
                   Status = o.Status,
                   Confirmed = o.Confirmed == 1,
                   CardCode = o.CardCode,
                   Quantity = o.Quantity,
                   Price = o.Price,
                   Currency = o.Currency,
                   Uom = i != null ? i.InventoryUoMCode : null,
                   WhsCode = o.WhsCode,
                   BinCode = o.BinCode,
                   ProductionLine = o.ProductionLine,
                   DeliveryDate = o.DeliveryDate,
                   BaseType = o.BaseType,
                   BaseDocEntry = o.BaseDocEntry,
                   BaseDocNum = o.BaseDocNum,
                   BaseLine = o.BaseLine,
                   BaseLine2 = o.BaseLine2,
                   Info = o.Info,
                   AdditionalText = o.AdditionalText,
                   Project = o.Project,
                   ProjectUid = o.ProjectUid,
                   ProfitCenter = o.ProfitCenter,
                   BlanketAgreementNo = o.BlanketAgreementNo,
                   ProductionType = o.ProductionType,
                   Version = o.Version,
                   DrawingNumber = o.DrawingNumber,
                   ShortVariant = o.ShortVariant,
                   Configuration = o.Configuration,
                   Udf1 = o.Udf1,
                   Udf2 = o.Udf2,
                   Udf3 = o.Udf3,
                   Udf4 = o.Udf4,
                   BranchId = o.BranchId,
                   BranchName = o.BranchName,
                   CreatedOn = o.CreatedOn,
                   CreatedBy = o.CreatedBy,
                   ModifiedOn = o.ModifiedOn,
                   ModifiedBy = o.ModifiedBy,
                   IsGrossPrice = o.IsGrossPrice == Yes,
                   Length = o.Length,
                   Width = o.Width,
                   Height = o.Height,
                   NumInBuy = numInBuy,
                   PurchaseQuantity = o.Quantity / numInBuy,
                   PurchaseUom = i != null ? i.PurchaseUoM : null,
                   InventoryUom = i != null ? i.InventoryUoMCode : null,
                   LeadTime = i != null ? i.LeadTime : null,
                   Total = o.Quantity / numInBuy * o.Price,
                   SupplierName = p != null ? p.CardName : null,
                   DocumentKind = poEntry != null ? nameof(PurchaseDocumentKind.PurchaseOrder)
                       : drEntry != null ? nameof(PurchaseDocumentKind.Draft)
                       : quEntry != null ? nameof(PurchaseDocumentKind.Quotation)
                       : prEntry != null ? nameof(PurchaseDocumentKind.PurchaseRequest)
                       : null,
                   DocumentEntry = poEntry ?? drEntry ?? quEntry ?? prEntry,
                   DocumentNumber = poEntry != null ? poNum : drEntry != null ? drNum : quEntry != null ? quNum : prNum,
               };
    }

    /// <inheritdoc />
    public Task<PurchaseRequestDto?> GetByKeyAsync(int id)
    {
        // Filters the full listing query, so the single row carries the same joins, conversions
        // and document columns as the list; null when no visible request has this id.
        return Get().FirstOrDefaultAsync(o => o.Id == id);
    }

    /// <inheritdoc />
    public async Task<PurchaseRequestDto> CreateAsync(
            PurchaseRequestCreateDto dto, string currentUser)
    {
        // A null or whitespace-only code becomes empty and is refused just below.
        string itemCode = dto.ItemCode?.Trim() ?? "";

        if (itemCode.Length == 0)
        {
            throw new ArgumentException("An item is required.");
        }

        // Checks that the item exists and loads the defaults the new row falls back on.
        var item = await NewRequestItemQuery(itemCode).FirstOrDefaultAsync()
                ?? throw new ArgumentException($"Item {itemCode} does not exist.");

        // PurchaseItem is compared trimmed against Y, so null, N or any other value is refused.
        if (item.PurchaseItem?.Trim() != Yes)
        {
            throw new ArgumentException($"Item {itemCode} is not a purchase item.");
        }

        var today = Today();
        // Unlike UpdateAsync, creation does not require a delivery date; a missing one is set to
        // today further down, after validation.
        ValidateEditableFields(dto, deliveryDateRequired: false, today);

        var company = await CompanyAsync();

        // A new row always starts as type B with status 0, which IsOpen counts as open.
        var request = new MrpOrderDB
        {
            Typ       = PurchaseRequestType,
            Status    = 0,
            ItemCode  = itemCode,
            CreatedOn = timeProvider.GetLocalNow().DateTime,
            CreatedBy = currentUser,
        };

        // ApplyEditableFields runs first, so the ??= lines below fill only the fields the caller
        // left blank. Text turns whitespace into null, so a blank warehouse also falls back to the
        // item's default.
        ApplyEditableFields(request, dto, NumInBuyOrOne(item.NumInBuy));
        // Falls back to the item's default warehouse, then its preferred vendor, the company's
        // main currency, today, and a price of 0.
        request.WhsCode      ??= Text(item.DefaultWarehouse);
        request.CardCode     ??= Text(item.PreferredVendor);
        request.Currency     ??= company.MainCurrency;
        request.DeliveryDate ??= today;
        // Price is nullable on the DTO; a new request stores 0 rather than null when none is
        // given.
        request.Price        ??= 0;

        beasContext.MrpOrders.Add(request);
        await beasContext.SaveChangesAsync();

        // Re-read through Get() after saving, so the returned DTO carries the database-generated
        // Id along with the joined names and units.
        return await Get().FirstAsync(o => o.Id == request.Id);
    }

    /// <inheritdoc />
    public async Task<PurchaseRequestDto> UpdateAsync(
            int id, PurchaseRequestUpdateDto dto, string currentUser)
    {
        // Loaded with tracking, so the changes made below are saved by SaveChangesAsync.
        var request = await Requests().FirstOrDefaultAsync(o => o.Id == id)
                ?? throw new EntityNotFoundException("PURCHASE_REQUEST", id);

        // Status null or 0 is open; any other value, such as ClosedStatus, blocks edits.
        if (!IsOpen(request))
        {
            throw new InvalidOperationException(
                    $"Purchase request {id} is closed and cannot be changed.");
        }

        var today = Today();
        ValidateEditableFields(dto, deliveryDateRequired: true, today);

        // The factor is read again from the item. A missing item or a factor that is null, 0 or
        // negative gives 1.
        var numInBuy = await NumInBuyAsync(request.ItemCode, CancellationToken.None);

        // Every editable field is overwritten, not merged. A field the caller sends as null or
        // blank is cleared, for example the warehouse or the supplier.
        ApplyEditableFields(request, dto, numInBuy);

        request.ModifiedOn = timeProvider.GetLocalNow().DateTime;
        request.ModifiedBy = currentUser;
        await beasContext.SaveChangesAsync();

        // Returns the fresh listing row, with document and join columns recomputed.
        return await GetByKeyAsync(id);
    }

    /// <inheritdoc />
    public async Task DeleteAsync(int id)
    {
        // Only rows visible through Requests() can be deleted, so a type F row with this id is
        // reported as not found.
        var request = await Requests().FirstOrDefaultAsync(o => o.Id == id)
                ?? throw new EntityNotFoundException("PURCHASE_REQUEST", id);

        if (!IsOpen(request))
        {
            throw new InvalidOperationException(
                    $"Purchase request {id} is closed and cannot be deleted.");
        }

        // Closed requests have already been turned into a document and are kept. Only open ones
        // are removed.
        beasContext.MrpOrders.Remove(request);
        await beasContext.SaveChangesAsync();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<PurchaseRequestSupplierDto>> GetSuppliersAsync(
            IReadOnlyCollection<string> requestedBy, bool includeClosed,
            CancellationToken ct = default)
    {
        return await SuppliersQuery(requestedBy, includeClosed).ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<PurchaseRequestHeaderDefaultsDto> GetHeaderDefaultsAsync(
            string? cardCode, string? warehouseCode, CancellationToken ct = default)
    {
        // With no card code, or an unknown one, the supplier is null and every supplier-based
        // field below is null.
        var supplier = cardCode == null
                ? null
                : await SupplierDefaultsQuery(cardCode).FirstOrDefaultAsync(ct);

        // The supplier stores its default contact by name, so the code is looked up by card code
        // and that exact name. It stays null when the name is blank or matches no contact.
        int? contactPersonCode = string.IsNullOrWhiteSpace(supplier?.DefaultContactName)
                ? null
                : await ContactCodeQuery(cardCode!, supplier.DefaultContactName)
                        .FirstOrDefaultAsync(ct);

        var company = await CompanyAsync(ct);

        // The warehouse code is trimmed before the lookup. An unknown code yields no address.
        WarehouseAddress? warehouse = string.IsNullOrWhiteSpace(warehouseCode)
                ? null
                : await WarehouseAddressQuery(warehouseCode.Trim()).FirstOrDefaultAsync(ct);

        // AddressFromWarehouse is passed through from the company settings unchanged; the address
        // is filled whenever the warehouse was found, whatever that flag says.
        return new PurchaseRequestHeaderDefaultsDto
        {
            ContactPersonCode   = contactPersonCode,
            SalesPersonCode     = supplier?.SalesPersonCode,
            TransportationCode  = supplier?.ShippingTypeCode is { } code ? code : null,
            WarehouseCode       = Text(warehouseCode),
            Address             = warehouse == null ? null : AddressText(warehouse),
            AddressFromWarehouse = company.AddressFromWarehouse,
        };
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<PurchaseRequestSalesPersonDto>> GetSalesPersonsAsync(
            CancellationToken ct = default)
    {
        return await SalesPersonsQuery().ToListAsync(ct);
    }

    /// <summary>
    /// Every request the screen may see.
    /// </summary>
    internal IQueryable<MrpOrderDB> Requests()
    {
        // Rows with a null type are hidden too. Every type except F, B included, is visible.
        return beasContext.MrpOrders.Where(o => o.Typ != null && o.Typ != ProductionRequestType);
    }

    /// <summary>
    /// The purchase-order document each request produced, if any.
    /// </summary>
    internal IQueryable<RequestDocument> PurchaseOrderDocuments()
    {
        // Only lines whose base request type is pr point back at a request. When several order
        // lines point at the same request, the highest DocEntry wins, e.g. entries 40 and 52 give
        // 52.
        var links = beasContext.PurchaseOrderLines.AsNoTracking()
                .Where(line => line.BaseRequestType == "pr"
                        && line.BaseRequestEntry != null)
                .GroupBy(line => line.BaseRequestEntry!.Value, line => line.DocEntry)
                .Select(g => new RequestDocument
                {
                    RequestId = g.Key,
                    DocEntry  = g.Max(),
                });

        // The join to the header adds the document number. A link whose header is missing drops
        // out.
        return from link in links
               join header in beasContext.PurchaseOrders.AsNoTracking()
                       on link.DocEntry equals header.DocEntry
               select new RequestDocument
               {
                   RequestId = link.RequestId,
                   DocEntry  = link.DocEntry,
                   DocNum    = header.DocNum,
               };
    }

    /// <summary>
    /// The quotation each request produced, if any.
    /// </summary>
    internal IQueryable<RequestDocument> QuotationDocuments()
    {
        // Same shape as PurchaseOrderDocuments over quotation lines: highest DocEntry per request,
        // then its header's number.
        var links = beasContext.PurchaseQuotationLines.AsNoTracking()
                .Where(line => line.BaseRequestType == "pr"
                        && line.BaseRequestEntry != null)
                .GroupBy(line => line.BaseRequestEntry!.Value, line => line.DocEntry)
                .Select(g => new RequestDocument
                {
                    RequestId = g.Key,
                    DocEntry  = g.Max(),
                });

        return from link in links
               join header in beasContext.PurchaseQuotations.AsNoTracking()
                       on link.DocEntry equals header.DocEntry
               select new RequestDocument
               {
                   RequestId = link.RequestId,
                   DocEntry  = link.DocEntry,
                   DocNum    = header.DocNum,
               };
    }

    /// <summary>
    /// The SAP purchase request each request was written into, if any.
    /// </summary>
    internal IQueryable<RequestDocument> SapPurchaseRequestDocuments()
    {
        // Same shape again over SAP purchase request lines, giving the newest such document per
        // request.
        var links = beasContext.PurchaseRequestLines.AsNoTracking()
                .Where(line => line.BaseRequestType == "pr"
                        && line.BaseRequestEntry != null)
                .GroupBy(line => line.BaseRequestEntry!.Value, line => line.DocEntry)
                .Select(g => new RequestDocument
                {
                    RequestId = g.Key,
                    DocEntry  = g.Max(),
                });

        return from link in links
               join header in beasContext.PurchaseRequests.AsNoTracking()
                       on link.DocEntry equals header.DocEntry
               select new RequestDocument
               {
                   RequestId = link.RequestId,
                   DocEntry  = link.DocEntry,
                   DocNum    = header.DocNum,
               };
    }

    /// <summary>
    /// The draft purchase order each request produced, if any.
    /// </summary>
    internal IQueryable<RequestDocument> DraftDocuments()
    {
        // Drafts are joined to their header before grouping, because only drafts whose object type
        // is 22 count. Drafts of other object types never show as a request's document.
        var links = beasContext.PurchaseDraftLines.AsNoTracking()
                .Join(beasContext.PurchaseDrafts.AsNoTracking(),
                        line => line.DocEntry,
                        header => header.DocEntry,
                        (line, header) => new { line, header })
                .Where(h => h.header.ObjType == PurchaseOrderDraftType
                        && h.line.BaseRequestType == "pr"
                        && h.line.BaseRequestEntry != null)
                .GroupBy(h => h.line.BaseRequestEntry!.Value, h => h.line.DocEntry)
                .Select(g => new RequestDocument
                {
                    RequestId = g.Key,
                    DocEntry  = g.Max(),
                });

        // The header is joined a second time to fetch the DocNum of the chosen draft.
        return from link in links
               join header in beasContext.PurchaseDrafts.AsNoTracking()
                       on link.DocEntry equals header.DocEntry
               select new RequestDocument
               {
                   RequestId = link.RequestId,
                   DocEntry  = link.DocEntry,
                   DocNum    = header.DocNum,
               };
    }

    /// <summary>
    /// An item together with the defaults its new request is filled with.
    /// </summary>
    internal IQueryable<NewRequestItem> NewRequestItemQuery(string itemCode)
    {
        // The projection copies the fields CreateAsync needs; the conversion factor is still raw
        // here and CreateAsync passes it through NumInBuyOrOne.
        return beasContext.Items.AsNoTracking()
                .Where(i => i.ItemCode == itemCode)
                .Select(i => new NewRequestItem
                {
                    PurchaseItem       = i.PurchaseItem,
                    NumInBuy           = i.PurchaseConversionFactor,
                    DefaultWarehouse   = i.DefaultWarehouse,
                    PreferredVendor    = i.PreferredVendor,
                });
    }

    /// <summary>
    /// The supplier fields a new document's header is filled with.
    /// </summary>
    internal IQueryable<SupplierDefaults> SupplierDefaultsQuery(string cardCode)
    {
        // Currency feeds document creation; the contact name, sales person and shipping type feed
        // GetHeaderDefaultsAsync.
        return beasContext.BusinessPartners.AsNoTracking()
                .Where(p => p.CardCode == cardCode)
                .Select(p => new SupplierDefaults
                {
                    Currency           = p.Currency,
                    DefaultContactName = p.DefaultContactName,
                    SalesPersonCode    = p.SalesPersonCode,
                    ShippingTypeCode   = p.ShippingTypeCode,
                });
    }

    /// <summary>
    /// The contact person a supplier's default contact name refers to. SAP keys documents by
    /// <c>CntctCode</c> while the supplier keeps the name.
    /// </summary>
    internal IQueryable<int?> ContactCodeQuery(string cardCode, string contactName)
    {
        // The contact name must match exactly as stored, since no trimming is applied here.
        return beasContext.ContactPersons.AsNoTracking()
                .Where(c => c.CardCode == cardCode && c.Name == contactName)
                .Select(c => (int?)c.Code);
    }

    /// <summary>
    /// The vendors of the requests the given users created (all users when none is given), with
    /// their open and closed request counts; closed requests count only with includeClosed.
    /// </summary>
    internal IQueryable<PurchaseRequestSupplierDto> SuppliersQuery(IReadOnlyCollection<string> requestedBy, bool includeClosed)
    {
        // Copied to an array so the Contains below can be translated into a database filter.
        string[] users = requestedBy.ToArray();
        var requests = Requests().AsNoTracking().Where(o => o.CardCode != null && o.CardCode != "");
        // An empty user list means no filter, so requests from all users are counted.
        if (users.Length > 0)
            requests = requests.Where(o => users.Contains(o.CreatedBy!));
        // Without includeClosed only open rows remain, so ClosedCount is always 0 in that case.
        if (!includeClosed)
            requests = requests.Where(o => o.Status == null || o.Status == 0);
        // Requests with a null or empty card code were dropped above, so every group has a card
        // code. The supplier's name comes from a correlated subquery and is null when the card
        // code matches no business partner.
        return requests
                .GroupBy(o => o.CardCode!)
                .Select(g => new PurchaseRequestSupplierDto
                {
                    CardCode    = g.Key,
                    CardName    = beasContext.BusinessPartners.Where(p => p.CardCode == g.Key).Select(p => p.CardName).FirstOrDefault(),
                    OpenCount   = g.Count(o => o.Status == null || o.Status == 0),
                    ClosedCount = g.Count(o => o.Status != null && o.Status != 0),
                })
                .OrderBy(v => v.CardCode);
    }

    /// <summary>
    /// The address fields taken from a warehouse.
    /// </summary>
    internal IQueryable<WarehouseAddress> WarehouseAddressQuery(string warehouseCode)
    {
        // BranchId is read for document creation; the street, zip code, city and country feed
        // AddressText.
        return beasContext.Warehouses.AsNoTracking()
                .Where(w => w.WhsCode == warehouseCode)
                .Select(w => new WarehouseAddress
                {
                    BranchId = w.BPLid,
                    Street   = w.Street,
                    ZipCode  = w.ZipCode,
                    City     = w.City,
                    Country  = w.Country,
                });
    }

    /// <summary>
    /// The list of a request's sales person. Id -1 means "no sales person" and is always
    /// listed, whether or not it is marked active.
    /// </summary>
    internal IQueryable<PurchaseRequestSalesPersonDto> SalesPersonsQuery()
    {
        // Sorted by name, so the -1 entry sits wherever its name falls rather than always first.
        return beasContext.SalesPersons.AsNoTracking()
                .Where(s => s.SlpCode == -1 || s.Active == Yes)
                .OrderBy(s => s.SlpName)
                .Select(s => new PurchaseRequestSalesPersonDto
                {
                    SlpCode = s.SlpCode,
                    SlpName = s.SlpName,
                });
    }

    /// <summary>
    /// Writes every editable field from the DTO, clearing fields left null or blank. Both
    /// CreateAsync and UpdateAsync rely on that.
    /// </summary>
    private static void ApplyEditableFields(
            MrpOrderDB request, PurchaseRequestUpdateDto dto, decimal numInBuy)
    {
        // The purchase quantity is converted to inventory units and rounded to six decimals. For
        // example, 2.5 purchase units at 12 per unit store 30.
        request.Quantity              = dto.PurchaseQuantity is { } quantity
                ? Math.Round(quantity * numInBuy, QuantityDecimals)
                : null;
        request.Price                 = dto.Price;
        request.Currency              = Text(dto.Currency);
        request.IsGrossPrice          = dto.IsGrossPrice ? Yes : No;
        request.Info                  = Text(dto.Info);
        request.Confirmed             = dto.Confirmed ? 1 : 0;
        request.Length                = dto.Length;
        request.Width                 = dto.Width;
        request.Height                = dto.Height;
        // Only the date part is kept; any time of day is dropped.
        request.DeliveryDate          = dto.DeliveryDate?.Date;
        request.WhsCode               = Text(dto.WhsCode);
        request.CardCode              = Text(dto.CardCode);
        request.DrawingNumber         = Text(dto.DrawingNumber);
        request.Version               = Text(dto.Version);
        request.Project               = Text(dto.Project);
        // A project id or blanket agreement of 0 or less is stored as null.
        request.ProjectUid            = dto.ProjectUid is { } projectUid and > 0
                ? projectUid : null;
        request.ProfitCenter          = Text(dto.ProfitCenter);
        request.BlanketAgreementNo    = dto.BlanketAgreementNo is { } agreement and > 0
                ? agreement : null;
        request.AdditionalText         = Text(dto.AdditionalText);
        request.Udf1                  = Text(dto.Udf1);
        request.Udf2                  = Text(dto.Udf2);
        request.Udf3                  = Text(dto.Udf3);
        request.Udf4                  = Text(dto.Udf4);
    }

    /// <summary>
    /// Throws ArgumentException on the first rule broken, so the caller sees one message at a time.
    /// </summary>
    private static void ValidateEditableFields(
            PurchaseRequestUpdateDto dto, bool deliveryDateRequired, DateTime today)
    {
        // The pattern rejects null as well as 0 and negative quantities.
        if (dto.PurchaseQuantity is not > 0)
        {
            throw new ArgumentException("Quantity must be greater than zero.");
        }

        // A null price passes; CreateAsync later turns it into 0, while UpdateAsync stores null.
        if (dto.Price is < 0)
        {
            throw new ArgumentException("The price cannot be negative.");
        }

        if (deliveryDateRequired && dto.DeliveryDate == null)
        {
            throw new ArgumentException("A delivery date is required.");
        }

        // Compared by date, so today is accepted and yesterday is not, whatever the time of day.
        if (dto.DeliveryDate is { } deliveryDate && deliveryDate.Date < today)
        {
            throw new ArgumentException("The delivery date cannot lie in the past.");
        }
    }

    /// <summary>
    /// Used for a single item; NumInBuyByItemAsync does the same for many items at once.
    /// </summary>
    private async Task<decimal> NumInBuyAsync(string itemCode, CancellationToken ct)
    {
        var numInBuy = await beasContext.Items.AsNoTracking()
                .Where(i => i.ItemCode == itemCode)
                .Select(i => i.PurchaseConversionFactor)
                .FirstOrDefaultAsync(ct);

        // A missing item gives a null factor, which also becomes 1.
        return NumInBuyOrOne(numInBuy);
    }

    /// <summary>
    /// Reads the first company row. Branch and address switches are Y flags turned into booleans.
    /// </summary>
    private async Task<CompanySettings> CompanyAsync(CancellationToken ct = default)
    {
        var settings = await beasContext.CompanyInfo.AsNoTracking()
                .Select(c => new CompanySettings(
                        c.MainCurrency,
                        c.MultipleBranches == Yes,
                        c.AddressFromWarehouse == Yes))
                .FirstOrDefaultAsync(ct);

        // Without a company row there is no main currency and both switches are off.
        if (settings == null)
        {
            return new CompanySettings(null, false, false);
        }

        // Blank currency becomes null, so CreateAsync's ??= leaves Currency null rather than
        // blank.
        return settings with { MainCurrency = Text(settings.MainCurrency)?.Trim() };
    }

    /// <summary>
    /// Returned by CompanyAsync and used by CreateAsync, GetHeaderDefaultsAsync and
    /// DocumentDefaultsAsync.
    /// </summary>
    private sealed record CompanySettings(
            string? MainCurrency, bool MultipleBranches, bool AddressFromWarehouse);

    /// <summary>
    /// A warehouse's address as lines: street, zip code with city, and country.
    /// </summary>
    private static string? AddressText(WarehouseAddress warehouse)
    {
        // Blank parts are dropped before joining. A zip code with a blank city gives just the zip
        // code, and both blank give an empty line.
        string cityLine = string.Join(" ",
                new[] { warehouse.ZipCode, warehouse.City }.Select(Text).OfType<string>());

        var lines = new[] { warehouse.Street, cityLine, warehouse.Country }
                .Select(Text).OfType<string>().ToList();

        // The empty city line becomes null through Text and is dropped with the other blank lines.
        // Lines are joined with a carriage return, and a warehouse with no address text gives
        // null.
        return lines.Count != 0 ? string.Join("\r", lines) : null;
    }

    /// <summary>
    /// Local date from the injected TimeProvider, used for delivery-date checks, the posting-period
    /// check and price queries.
    /// </summary>
    private DateTime Today()
    {
        return timeProvider.GetLocalNow().Date;
    }

    /// <summary>
    /// The single open test shared by edit, delete, document creation and the supplier counts.
    /// </summary>
    private static bool IsOpen(MrpOrderDB request)
    {
        return request.Status is null or 0;
    }

    /// <summary>
    /// Null, 0 and negative factors all count as 1, so no quantity is ever divided by zero.
    /// </summary>
    private static decimal NumInBuyOrOne(decimal? numInBuy)
    {
        return numInBuy is > 0 ? numInBuy.Value : 1m;
    }

    /// <summary>
    /// Turns blank input into null and trims the rest.
    /// </summary>
    private static string? Text(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// One link from a request to a document. DocEntry and DocNum are nullable so an absent link
    /// reads as null in Get().
    /// </summary>
    internal sealed class RequestDocument
    {
        public int      RequestId { get; set; }
        public int?     DocEntry  { get; set; }
        public int?     DocNum    { get; set; }
    }

    /// <summary>
    /// Shape read by NewRequestItemQuery; NumInBuy is the raw, possibly null factor.
    /// </summary>
    internal sealed class NewRequestItem
    {
        public string? PurchaseItem     { get; set; }
        public decimal? NumInBuy        { get; set; }
        public string? DefaultWarehouse { get; set; }
        public string? PreferredVendor  { get; set; }
    }

    /// <summary>
    /// Shape read by SupplierDefaultsQuery.
    /// </summary>
    internal sealed class SupplierDefaults
    {
        public string?  Currency           { get; set; }
        public string?  DefaultContactName  { get; set; }
        public int?     SalesPersonCode     { get; set; }
        public short?   ShippingTypeCode    { get; set; }
    }

    /// <summary>
    /// Shape read by WarehouseAddressQuery; BranchId is the warehouse's branch.
    /// </summary>
    internal sealed class WarehouseAddress
    {
        public int?   BranchId { get; set; }
        public string? Street  { get; set; }
        public string? ZipCode { get; set; }
        public string? City    { get; set; }
        public string? Country { get; set; }
    }

    /// <summary>
    /// A version whose status forbids purchase orders, with the item it belongs to.
    /// </summary>
    internal sealed class LockedVersion
    {
        public string ItemCode { get; set; } = "";
        public string Version  { get; set; } = "";
    }

    /// <summary>
    /// A supplier and a purchase order line of it.
    /// </summary>
    internal sealed class SupplierLine
    {
        public string? CardCode  { get; set; }
        public int     DocEntry  { get; set; }
        public int     LineNum   { get; set; }
    }

    /// <summary>
    /// A purchase order line and everything the price panel shows of it.
    /// </summary>
    internal sealed class LastPurchaseLine
    {
        public string   CardCode        { get; set; } = "";
        public string?  CardName        { get; set; }
        public int      DocEntry        { get; set; }
        public int      DocNum          { get; set; }
        public DateTime? DocDate        { get; set; }
        public decimal? Quantity        { get; set; }
        public decimal? NumPerMsr       { get; set; }
        public decimal? Price           { get; set; }
        public string?  Currency        { get; set; }
        public string?  UnitMeasure     { get; set; }
    }

    /// <summary>
    /// Only the fields the order history and the price panel need of a request.
    /// </summary>
    private sealed class RequestItem
    {
        public string  ItemCode { get; set; } = "";
        public decimal? Quantity { get; set; }
        public string? CardCode { get; set; }
    }

    /// <inheritdoc />
    public async Task<PurchaseDocumentResultDto> CreateDocumentAsync(
            PurchaseDocumentRequestDto request, string currentUser,
            CancellationToken ct = default)
    {
        // Duplicates are removed and ids sorted ascending. The refetched rows come back in this
        // order and ClosedIds reports it.
        var ids = (request.Ids ?? Array.Empty<int>()).Distinct().Order().ToList();

        if (ids.Count == 0)
        {
            throw new ArgumentException("Select at least one purchase request.");
        }

        // Refetched with tracking, so CloseAsync can later mark these same entities closed and
        // save them.
        var requests = await LoadTickedAsync(ids, ct);
        // The first closed request in id order stops the whole operation before anything is sent.
        await EnsureAllOpenAsync(requests, ct);

        // A SAP purchase request belongs to no single supplier.
        var cardCode = request.Kind == PurchaseDocumentKind.PurchaseRequest
                ? null
                : SingleSupplier(requests);

        // Version locks are checked only for purchase orders; drafts, quotations and SAP purchase
        // requests skip them.
        if (request.Kind == PurchaseDocumentKind.PurchaseOrder)
        {
            await EnsureVersionsAllowPurchaseOrderAsync(requests, ct);
        }

        DateTime today = Today();

        // Checked on today's date, the date the document is built with.
        if (!await PostingPeriodOpenQuery(today).AnyAsync(ct))
        {
            throw new InvalidOperationException(
                    $"Posting period closed for {today:yyyy-MM-dd}");
        }

        // The warehouse for the defaults comes from the request with the lowest id. For a SAP
        // purchase request the card code is null, so no supplier defaults are read.
        var defaults   = await DocumentDefaultsAsync(cardCode, requests[0].WhsCode, ct);
        // Read once for all items here, so the payload builder does not query per line.
        var numInBuyBy = await NumInBuyByItemAsync(requests, ct);

        // The payload is built before the claim is taken. A failed check or build leaves the rows
        // unclaimed.
        var payload = PurchaseRequestDocumentPayload.Build(
                request.Kind, requests, numInBuyBy,
                request.Header ?? new PurchaseDocumentHeaderDto(),
                defaults, today);

        string resource = PurchaseRequestDocumentPayload.Resource(request.Kind);

        // The claim is taken only after every check has passed, just before posting.
        var claim = await MrpOrderClaim.TakeAsync(
                beasContext, requests, ClaimRefusedMessage, ct);

        int documentEntry;
        int? documentNumber;

        // Whatever happens while posting, the finally block releases the claim. Settle runs only
        // once SAP has returned an entry.
        try
        {
            using JsonDocument created = await sapClient.PostAndReadAsync(resource, payload);

            // SAP's answer is read for DocEntry and DocNum; ReadInt gives null when a property is
            // missing.
            int? entry = ReadInt(created, "DocEntry");

            // A success without an entry is still an error. Settle is skipped and the message
            // warns that the document may exist.
            if (entry == null)
            {
                throw new InvalidOperationException(
                        $"SAP accepted the {resource} document but returned no DocEntry; "
                        + "it may exist without being reported here.");
            }

            documentEntry  = entry.Value;
            documentNumber = ReadInt(created, "DocNum");
            // Reached only after a DocEntry was read, just before the claim is released.
            claim.Settle(requests);
        }
        finally
        {
            // Runs on success and failure alike.
            await claim.ReleaseAsync();
        }

        // Logged before closing, so the created document is on record even if closing fails.
        logger.LogInformation(
                "Created {Resource} {DocumentEntry} (number {DocumentNumber}) for {CardCode} "
                + "from purchase requests {Ids}",
                resource, documentEntry, documentNumber, cardCode, ids);

        // The document number is used for messages, falling back to the entry when SAP returned no
        // number.
        await CloseAsync(requests, request.Kind, documentNumber ?? documentEntry, currentUser);

        // ClosedIds is the sorted, distinct list of ids, the same requests CloseAsync marked
        // closed.
        return new PurchaseDocumentResultDto
        {
            Kind           = request.Kind,
            DocumentEntry  = documentEntry,
            DocumentNumber = documentNumber,
            ClosedIds      = ids,
        };
    }

    /// <summary>
    /// The item versions whose status forbids purchase orders, for the given items.
    /// </summary>
    internal IQueryable<LockedVersion> LockedVersionsQuery(IReadOnlyCollection<string> itemCodes)
    {
        // A version counts as locked when its status row says CanPurchaseOrder is 0. Versions
        // without a matching status row do not appear.
        return from version in beasContext.ItemVersions.AsNoTracking()
               join status in beasContext.ItemVersionStatuses.AsNoTracking()
                       on version.Status equals status.Status
               where itemCodes.Contains(version.ItemCode)
                       && status.CanPurchaseOrder == 0
               select new LockedVersion
               {
                   ItemCode = version.ItemCode,
                   Version  = version.Version,
               };
    }

    /// <summary>
    /// Whether a date lies in an open posting period: its posting, due and tax date ranges
    /// must all hold the date.
    /// </summary>
    internal IQueryable<int> PostingPeriodOpenQuery(DateTime date)
    {
        // Yields one row per matching period and is only tested with AnyAsync. The date must lie
        // inside all three ranges of the same period, and that period's status must not be Y.
        return beasContext.PostingPeriods.AsNoTracking()
                .Where(p => p.PeriodStatus != Yes
                        && p.PostingDateFrom <= date && p.PostingDateTo >= date
                        && p.DueDateFrom <= date && p.DueDateTo >= date
                        && p.TaxDateFrom <= date && p.TaxDateTo >= date)
                .Select(p => 1);
    }

    /// <summary>
    /// Refetches the ticked rows in the order of their ids, failing if any of them is gone.
    /// </summary>
    private async Task<List<MrpOrderDB>> LoadTickedAsync(List<int> ids, CancellationToken ct)
    {
        // Rows of type F or without a type are not found here and are reported as no longer
        // existing.
        var found = await Requests().Where(o => ids.Contains(o.Id))
                .ToDictionaryAsync(o => o.Id, ct);

        foreach (int id in ids)
        {
            if (!found.ContainsKey(id))
            {
                throw new InvalidOperationException(
                        $"Purchase request {id} no longer exists");
            }
        }

        // Rebuilds the list in the order of the sorted ids; the order does not come from the
        // database.
        return ids.Select(id => found[id]).ToList();
    }

    private async Task EnsureAllOpenAsync(List<MrpOrderDB> requests, CancellationToken ct)
    {
        // Only the first closed request is reported, even when several are closed.
        var closed = requests.FirstOrDefault(r => !IsOpen(r));

        if (closed == null)
        {
            return;
        }

        // Re-reads the listing row to name the document that closed the request.
        var existing = await GetByKeyAsync(closed.Id);
        // DocumentKind holds an enum member name, so it parses back to the kind. For example, a
        // request closed by purchase order 4711 gives " (purchase order 4711)". With no document
        // found the suffix is empty.
        string existingText = existing?.DocumentKind
                        is { } kind
                        && Enum.TryParse(kind, out PurchaseDocumentKind parsed)
                ? $" ({InSentence(KindText(parsed))} {existing.DocumentNumber})"
                : "";

        throw new InvalidOperationException(
                $"Purchase request {closed.Id} is closed{existingText}");
    }

    /// <summary>
    /// Every request must have a card code, and the trimmed codes must all be the same; for
    /// example, " V1" and "V1" count as one supplier.
    /// </summary>
    private static string SingleSupplier(List<MrpOrderDB> requests)
    {
        // One blank card code fails the whole selection before suppliers are compared.
        if (requests.Any(r => string.IsNullOrWhiteSpace(r.CardCode)))
        {
            throw new InvalidOperationException("Supplier required");
        }

        // At least one request exists here, so the list holds one or more codes and the indexing
        // below is in range.
        var suppliers = requests.Select(r => r.CardCode!.Trim()).Distinct().ToList();

        if (suppliers.Count > 1)
        {
            throw new InvalidOperationException(
                    "The selected requests belong to different suppliers");
        }

        return suppliers[0];
    }

    /// <summary>
    /// Only requests with both an item and a version are checked; the others pass.
    /// </summary>
    private async Task EnsureVersionsAllowPurchaseOrderAsync(
            List<MrpOrderDB> requests, CancellationToken ct)
    {
        // Blank versions or item codes mean there is nothing to lock.
        var versioned = requests
                .Where(r => !string.IsNullOrWhiteSpace(r.Version)
                        && !string.IsNullOrWhiteSpace(r.ItemCode))
                .ToList();

        if (versioned.Count == 0)
        {
            return;
        }

        // All locked versions of the involved items are fetched in one query, then matched in
        // memory.
        var itemCodes = versioned.Select(r => r.ItemCode!.Trim()).Distinct().ToList();
        var locked = await LockedVersionsQuery(itemCodes).ToListAsync(ct);

        foreach (var r in versioned)
        {
            string itemCode = r.ItemCode!.Trim();
            string version  = r.Version!.Trim();

            // Both sides are trimmed before comparing, so padded codes in either table still
            // match.
            if (locked.Any(l => l.ItemCode.Trim() == itemCode
                    && l.Version.Trim() == version))
            {
                throw new InvalidOperationException(
                        $"Item {itemCode} version {version} does not allow purchase orders");
            }
        }
    }

    /// <summary>
    /// The supplier, company and warehouse defaults a new document is built with.
    /// </summary>
    private async Task<PurchaseDocumentDefaults> DocumentDefaultsAsync(
            string? cardCode, string? warehouseCode, CancellationToken ct)
    {
        // Null for a SAP purchase request, which has no single supplier.
        var supplier = cardCode == null
                ? null
                : await SupplierDefaultsQuery(cardCode).FirstOrDefaultAsync(ct);

        var company = await CompanyAsync(ct);

        var warehouse = string.IsNullOrWhiteSpace(warehouseCode)
                ? null
                : await WarehouseAddressQuery(warehouseCode.Trim()).FirstOrDefaultAsync(ct);

        // The supplier's currency and the company's main currency are both passed; the warehouse's
        // branch is null when no warehouse was found.
        return new PurchaseDocumentDefaults(
                supplier?.Currency,
                company.MainCurrency,
                company.MultipleBranches,
                warehouse?.BranchId,
                AppVersion.Current);
    }

    /// <summary>
    /// Reads the purchase conversion factor of every item at once: it is needed once per
    /// line, and asking the database for the same item twice would be wasted.
    /// </summary>
    private async Task<Dictionary<string, decimal>> NumInBuyByItemAsync(
            List<MrpOrderDB> requests, CancellationToken ct)
    {
        // Distinct non-null item codes. Requests without an item are not in the dictionary.
        var itemCodes = requests.Select(r => r.ItemCode).Where(c => c != null)
                .Distinct().ToList();

        // Items missing from the database are also absent from the result. Each factor goes
        // through NumInBuyOrOne, so stored values are always positive.
        return await beasContext.Items.AsNoTracking()
                .Where(i => itemCodes.Contains(i.ItemCode))
                .Select(i => new { i.ItemCode, i.PurchaseConversionFactor })
                .ToDictionaryAsync(i => i.ItemCode, i => NumInBuyOrOne(i.PurchaseConversionFactor), ct);
    }

    /// <summary>
    /// Marks the requests closed and records which document closed them. The document has
    /// already been written by the time this is called, so a failure here must be reported
    /// as a document that exists - resending it would create a second one.
    /// </summary>
    private async Task CloseAsync(
            List<MrpOrderDB> requests, PurchaseDocumentKind kind, int documentNumber,
            string currentUser)
    {
        // One timestamp for every request closed by this document.
        DateTime now = timeProvider.GetLocalNow().DateTime;

        // Mutates the tracked entities loaded by LoadTickedAsync; nothing is written until the
        // save below.
        foreach (var request in requests)
        {
            request.Status      = ClosedStatus;
            request.ModifiedOn  = now;
            request.ModifiedBy  = currentUser;
        }

        // The SAP document already exists at this point. A failed save is logged with the document
        // number and the ids, and rethrown wrapped with a message saying the document was created.
        try
        {
            await beasContext.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            // The ids are logged so the requests can be closed by hand against the named document.
            logger.LogError(ex,
                    "{Kind} {DocumentNumber} was created but purchase requests {Ids} could not be closed",
                    kind, documentNumber, requests.Select(r => r.Id));

            throw new InvalidOperationException(
                    $"{KindText(kind)} {documentNumber} was created but the requests could not be closed",
                    ex);
        }
    }

    /// <summary>
    /// Display text per kind; an unlisted value falls back to its enum name.
    /// </summary>
    private static string KindText(PurchaseDocumentKind kind)
    {
        return kind switch
        {
            PurchaseDocumentKind.PurchaseOrder   => "Purchase order",
            PurchaseDocumentKind.Draft           => "Draft purchase order",
            PurchaseDocumentKind.Quotation       => "Purchase quotation",
            PurchaseDocumentKind.PurchaseRequest => "SAP purchase request",
            _                                    => kind.ToString(),
        };
    }

    /// <summary>
    /// The second character decides the case. "Purchase order" becomes "purchase order", while "SAP
    /// purchase request" stays as it is.
    /// </summary>
    private static string InSentence(string text)
    {
        // An acronym such as SAP keeps its capitals
        return text.Length > 1 && char.IsUpper(text[1])
                ? text
                : char.ToLowerInvariant(text[0]) + text[1..];
    }

    /// <summary>
    /// Null when the property is absent or its number is not a whole 32-bit value.
    /// </summary>
    private static int? ReadInt(JsonDocument document, string property)
    {
        return document.RootElement.TryGetProperty(property, out var value)
                        && value.TryGetInt32(out int number)
                ? number
                : null;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<PurchaseRequestOrderLineDto>> GetOrdersAsync(
            int id, CancellationToken ct = default)
    {
        // Throws EntityNotFoundException when no visible request has this id.
        var request = await RequestItemAsync(id, ct);

        // History of the item across all suppliers, newest first, capped at MaxOrderLines rows.
        return await OrdersQuery(request.ItemCode).Take(MaxOrderLines).ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<PurchaseRequestLastPriceDto>> GetLastPricesAsync(
            int id, CancellationToken ct = default)
    {
        var request = await RequestItemAsync(id, ct);

        // One line per supplier that has ordered the item, from LastPurchaseLinesQuery.
        var lines = await LastPurchaseLinesQuery(request.ItemCode).ToListAsync(ct);

        // No supplier in this database has ever bought the item
        if (lines.Count == 0)
        {
            return [];
        }

        // Converts the SAP inventory-unit price into a price per purchase unit.
        decimal numInBuy = await NumInBuyAsync(request.ItemCode, ct);

        // The stored quantity is already in inventory units. A null, zero or negative quantity
        // asks SAP for the price of 1.
        decimal requestQuantity = request.Quantity is > 0 ? request.Quantity.Value : 1m;

        // Prices are asked for as of today.
        DateTime today = Today();

        // Two quantities per supplier, answered together.
        var queries = lines.SelectMany(line => new[]
                {
                        new SapItemPriceQuery(request.ItemCode, line.CardCode.Trim(), today,
                                InventoryQuantity: InventoryQuantity(line)),
                        new SapItemPriceQuery(request.ItemCode, line.CardCode.Trim(), today,
                                InventoryQuantity: requestQuantity),
                }).ToList();

        // Answers are read by position. Line i uses answers 2i, at its last quantity, and 2i+1, at
        // the request quantity. This relies on one answer per query, in query order.
        var answers = await itemPrices.GetManyAsync(queries, ct);

        // An empty string when the request has no supplier, so no row is moved to the top.
        string ownSupplier = request.CardCode?.Trim() ?? "";

        // The request's own supplier sorts first because false orders before true; the rest follow
        // by card code. With supplier V2 and lines V1, V2 and V3, the order is V2, V1, V3.
        return lines
                .Select((line, index) => LastPrice(line, answers[2 * index],
                        answers[2 * index + 1], numInBuy))
                .OrderBy(row => row.CardCode.Trim() != ownSupplier)
                .ThenBy(row => row.CardCode)
                .ToList();
    }

    /// <summary>
    /// The purchase order lines of an item, newest first.
    /// </summary>
    internal IQueryable<PurchaseRequestOrderLineDto> OrdersQuery(string itemCode)
    {
        // Newest first by date, ties broken by the higher DocEntry, then lines in their order
        // within the document.
        return from line in beasContext.PurchaseOrderLines.AsNoTracking()
               join header in beasContext.PurchaseOrders.AsNoTracking()
                       on line.DocEntry equals header.DocEntry
               where line.ItemCode == itemCode
               orderby header.DocDate descending, header.DocEntry descending,
                       line.LineNum
               select new PurchaseRequestOrderLineDto
               {
                   // InventoryQuantity multiplies by the units per order unit, keeping the plain
                   // quantity when that factor is null or 0.
                   CardCode          = header.CardCode,
                   CardName          = header.CardName,
                   DocEntry          = header.DocEntry,
                   DocNum            = header.DocNum,
                   DocDate           = header.DocDate,
                   LineNum           = line.LineNum,
                   Quantity          = line.Quantity,
                   UnitMeasure       = line.UnitMeasure,
                   Price             = line.Price,
                   Currency          = line.Currency,
                   InventoryQuantity = line.NumPerMsr == null || line.NumPerMsr == 0
                           ? line.Quantity : line.Quantity * line.NumPerMsr,
                   WarehouseCode     = line.WarehouseCode,
                   FreeText          = line.FreeText,
               };
    }

    /// <summary>
    /// The most recent purchase order line of the item, one per supplier: the last line of
    /// the item in that supplier's newest order.
    /// </summary>
    internal IQueryable<LastPurchaseLine> LastPurchaseLinesQuery(string itemCode)
    {
        // Every line of the item with its order's supplier; orders without a card code are
        // skipped.
        var suppliers = from line in beasContext.PurchaseOrderLines.AsNoTracking()
                        join header in beasContext.PurchaseOrders.AsNoTracking()
                                on line.DocEntry equals header.DocEntry
                        where line.ItemCode == itemCode && header.CardCode != null
                        select new SupplierLine
                        {
                            CardCode = header.CardCode,
                            DocEntry = line.DocEntry,
                            LineNum  = line.LineNum,
                        };

        // The newest order per supplier is the one with the highest DocEntry, not the latest date.
        // LineNum is left at 0 in this shape.
        var newestOrders = from line in suppliers
                           group line.DocEntry by line.CardCode into g
                           select new SupplierLine
                           {
                               CardCode = g.Key,
                               DocEntry = g.Max(),
                           };

        var newest = from line in suppliers
                     join newestOrder in newestOrders
                             on new { line.CardCode, line.DocEntry }
                             equals new { newestOrder.CardCode, newestOrder.DocEntry }
                     group line.LineNum by new { line.CardCode, line.DocEntry } into g
                     select new SupplierLine
                     {
                         CardCode = g.Key.CardCode,
                         DocEntry = g.Key.DocEntry,
                         LineNum  = g.Max(),
                     };

        // Joins back to the line and its header to read the quantity, price and document fields of
        // the chosen line.
        return from chosen in newest
               join line in beasContext.PurchaseOrderLines.AsNoTracking()
                       on new { chosen.DocEntry, chosen.LineNum }
                       equals new { line.DocEntry, line.LineNum }
               join header in beasContext.PurchaseOrders.AsNoTracking()
                       on line.DocEntry equals header.DocEntry
               select new LastPurchaseLine
               {
                   CardCode     = chosen.CardCode!,
                   CardName     = header.CardName,
                   DocEntry     = header.DocEntry,
                   DocNum       = header.DocNum,
                   DocDate      = header.DocDate,
                   Quantity     = line.Quantity,
                   NumPerMsr    = line.NumPerMsr,
                   Price        = line.Price,
                   Currency     = line.Currency,
                   UnitMeasure  = line.UnitMeasure,
               };
    }

    /// <summary>
    /// Turns SAP's inventory-unit prices into order-unit prices. The last-quantity price is scaled
    /// by the line's units per order unit, the request-quantity price by the item's factor. A null
    /// answer gives a null price.
    /// </summary>
    private static PurchaseRequestLastPriceDto LastPrice(
            LastPurchaseLine line, SapItemPrice? atLastQuantity,
            SapItemPrice? atRequestQuantity, decimal numInBuy)
    {
        // Same fallback as the item factor: null, 0 or negative counts as 1.
        decimal inventoryPerOrder = line.NumPerMsr is > 0 ? line.NumPerMsr.Value : 1m;

        return new PurchaseRequestLastPriceDto
        {
            CardCode        = line.CardCode,
            CardName        = line.CardName,
            DocEntry        = line.DocEntry,
            DocNum          = line.DocNum,
            DocDate         = line.DocDate,
            Quantity        = line.Quantity,
            Price           = line.Price,
            Currency        = line.Currency,
            UnitMeasure     = line.UnitMeasure,
            CurrentPrice    = NetUnitPrice(atLastQuantity) * inventoryPerOrder,
            CurrentCurrency = atLastQuantity?.Currency,
            QuantityPrice   = NetUnitPrice(atRequestQuantity) * numInBuy,
            QuantityCurrency = atRequestQuantity?.Currency,
        };
    }

    /// <summary>
    /// SAP's unit price, less the stated discount.
    /// </summary>
    private static decimal? NetUnitPrice(SapItemPrice? answer)
    {
        // No answer from SAP leaves the price empty rather than zero.
        if (answer == null)
        {
            return null;
        }

        // The discount is a percentage. A price of 10 with a discount of 5 gives 10 - 10/100*5 =
        // 9.5, rounded to six decimals.
        return decimal.Round(
                answer.Price - answer.Price / 100m * answer.Discount,
                PriceDecimals);
    }

    /// <summary>
    /// The inventory quantity of an order, at least one unit.
    /// </summary>
    private static decimal InventoryQuantity(LastPurchaseLine line)
    {
        // A line of 5 order units at 12 inventory units each asks for 60.
        decimal inventoryPerOrder = line.NumPerMsr is > 0 ? line.NumPerMsr.Value : 1m;

        decimal total = (line.Quantity ?? 0) * inventoryPerOrder;

        // A missing or zero quantity asks SAP for the price of one unit instead of zero.
        return total > 0 ? total : 1m;
    }

    /// <summary>
    /// Reads the item, quantity and supplier of a request, failing if it does not exist.
    /// </summary>
    private async Task<RequestItem> RequestItemAsync(int id, CancellationToken ct)
    {
        // Reads only the three fields the price and history views need. A null item code becomes
        // empty, which matches no order line.
        return await Requests().AsNoTracking().Where(o => o.Id == id)
                .Select(o => new RequestItem
                {
                    ItemCode = o.ItemCode ?? "",
                    Quantity = o.Quantity,
                    CardCode = o.CardCode,
                })
                .FirstOrDefaultAsync(ct)
                ?? throw new EntityNotFoundException("PURCHASE_REQUEST", id);
    }
}
