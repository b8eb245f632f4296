using System.Buffers;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using BeasBusiness.Models.MrpOrder;

namespace BeasBusiness.Others.Mrp;

/// <summary>
/// Shapes the engine's WorkOrders payload for MRP production request sets: either one work order
/// per request, or — for a merge selection — one collective order whose lines carry every
/// selected request, optionally headed by an assembly line.
/// </summary>
internal static class ProductionRequestWorkOrderPayload
{
    /// <summary>The name given to the allocation order a merge creates.</summary>
    internal const string MergedOrderName = "Collective order";

    /// <summary>The disposition code of an order-related work order.</summary>
    internal const string OrderRelatedDisposition = "A";

    private const string EngineDateFormat = "yyyy/MM/dd";

    /// <summary>The payload for one stand-alone production request — its own header, the request's line.</summary>
    internal static JsonObject Single(MrpOrderDB request, IReadOnlySet<string> orderRelatedItems)
    {
        return HeadedByFirst([request], orderRelatedItems);
    }

    /// <summary>
    /// The payload for a linked split chain: the first request supplies the header with its
    /// document reference, every request supplies a line.
    /// </summary>
    internal static JsonObject LinkedSplit(IReadOnlyList<MrpOrderDB> requests, IReadOnlySet<string> orderRelatedItems)
    {
        return HeadedByFirst(requests, orderRelatedItems);
    }

    /// <summary>Whether a stand-alone work order would carry the request's document reference in its header.</summary>
    internal static bool LinksHeader(MrpOrderDB request)
    {
        return HeaderBaseEntry(request) is not null;
    }

    /// <summary>
    /// The payload for a collective selection: the first request supplies the header, every
    /// request a plain line, and no allocation order is requested.
    /// </summary>
    internal static JsonObject Collective(IReadOnlyList<MrpOrderDB> requests, IReadOnlySet<string> orderRelatedItems)
    {
        // A collective header never gets BaseEntry, ByOrderNumber or a sent empty project, unlike
        // a header built by HeadedByFirst.
        var payload = Header(requests[0], allocate: false);
        payload["WorkorderPos"] = Lines(requests, orderRelatedItems);
        return payload;
    }

    /// <summary>
    /// The payload for a merge: the first selected request supplies the header, an allocation
    /// order is requested and the assembly line stays first among the lines.
    /// </summary>
    internal static JsonObject Merge(IReadOnlyList<MrpOrderDB> requests, IReadOnlySet<string> orderRelatedItems, string assemblyItem)
    {
        var payload = Header(requests[0], allocate: true);
        var lines = Lines(requests, orderRelatedItems);
        // The assembly line carries a quantity of 0 and must stay at index 0, ahead of every
        // request line. It has none of the request fields.
        lines.Insert(0, new JsonObject { ["ItemCode"] = assemblyItem, ["QuantityWhsUnit"] = 0m });
        payload["WorkorderPos"] = lines;
        return payload;
    }

    /// <summary>
    /// Converts the payload into a detached <see cref="JsonElement"/>, writing it with relaxed
    /// escaping.
    /// </summary>
    internal static JsonElement ToEngineJson(JsonObject payload)
    {
        var buffer = new ArrayBufferWriter<byte>();
        using (var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
        {
            payload.WriteTo(writer);
        }

        using var document = JsonDocument.Parse(buffer.WrittenMemory);
        // The element is cloned so it survives disposing the document that owns the buffer.
        return document.RootElement.Clone();
    }

    private static JsonObject Header(MrpOrderDB first, bool allocate, string? baseEntry = null)
    {
        var header = new JsonObject();
        AddDate(header, "DeliveryDate", first.DeliveryDate);
        header["AllocateOrder"] = allocate ? "Y" : "N";
        if (allocate)
        {
            header["AllocateOrderName"] = MergedOrderName;
        }

        AddText(header, "CardCode", first.CardCode);
        AddText(header, "BaseEntry", baseEntry);
        AddText(header, "Type", first.ProductionType);
        AddText(header, "AdditionalText", first.Info);
        // Stand-alone orders omit an empty project; an order linked to a document always sends
        // the project, empty when the request has none.
        if (baseEntry is null)
        {
            AddText(header, "Project", first.Project);
        }
        else
        {
            // A blank project is written as an empty string rather than left out, so the property
            // is always present on a linked header.
            header["Project"] = string.IsNullOrWhiteSpace(first.Project) ? string.Empty : first.Project;
        }

        return header;
    }

    private static JsonObject HeadedByFirst(IReadOnlyList<MrpOrderDB> requests, IReadOnlySet<string> orderRelatedItems)
    {
        var first = requests[0];
        // The header reference comes from the first request only. Every request still gets its own
        // line BaseEntry, governed by a different rule.
        var payload = Header(first, allocate: false, baseEntry: HeaderBaseEntry(first));
        AddText(payload, "ByOrderNumber", ByOrderNumber(first));
        payload["WorkorderPos"] = Lines(requests, orderRelatedItems);
        return payload;
    }

    private static JsonArray Lines(IReadOnlyList<MrpOrderDB> requests, IReadOnlySet<string> orderRelatedItems)
    {
        var lines = new JsonArray();
        foreach (var request in requests)
        {
            lines.Add(Line(request, orderRelatedItems));
        }

        return lines;
    }

    /// <summary>
    /// One work order line for a request: its base reference, item, quantity, date, user fields,
    /// document references, storage and configuration data.
    /// </summary>
    private static JsonObject Line(MrpOrderDB request, IReadOnlySet<string> orderRelatedItems)
    {
        var line = new JsonObject();
        // The line reference depends on the item being order related, and on any base type. The
        // header reference instead depends on base type K or V, regardless of the item.
        AddText(line, "BaseEntry", BaseEntry(request, orderRelatedItems));
        AddText(line, "ItemCode", request.ItemCode);
        if (request.Quantity is { } quantity)
        {
            line["QuantityWhsUnit"] = quantity;
        }

        AddDate(line, "DeliveryDate", request.DeliveryDate);
        AddText(line, "UDF1", request.Udf1);
        AddText(line, "UDF2", request.Udf2);
        AddText(line, "UDF3", request.Udf3);
        AddText(line, "UDF4", request.Udf4);
        AddText(line, "AdditionalText", request.AdditionalText);
        AddText(line, "BaseType", request.BaseType);
        // BaseDocEntry is written only when positive. BaseDocNum and the base lines are written
        // whenever they are non-null, even when they are zero.
        if (request.BaseDocEntry is > 0)
        {
            AddInteger(line, "BaseDocEntry", request.BaseDocEntry);
        }

        AddInteger(line, "BaseDocNum", request.BaseDocNum);
        AddInteger(line, "BaseLine", request.BaseLine);
        AddInteger(line, "BaseLine2", request.BaseLine2);
        AddText(line, "WhsCode", request.WhsCode);
        AddText(line, "BinCode", request.BinCode);
        AddText(line, "ProductionLine", request.ProductionLine);
        AddText(line, "Project", request.Project);
        AddText(line, "Version", request.Version);
        AddInteger(line, "Vri", request.Configuration);
        AddText(line, "ShortVariant", request.ShortVariant);
        return line;
    }

    /// <summary>
    /// The reference that commits a line to an existing document line: entry, line and type.
    /// Written only when the request has a document entry and its item is order related.
    /// </summary>
    private static string? BaseEntry(MrpOrderDB request, IReadOnlySet<string> orderRelatedItems)
    {
        // A missing item code can never be order related, so it is checked before the set lookup,
        // which would fail on null.
        if (request.BaseDocEntry is not > 0 || request.ItemCode is null || !orderRelatedItems.Contains(request.ItemCode))
        {
            return null;
        }

        // A missing BaseLine becomes an empty segment, for example "42==K".
        return $"{Integer(request.BaseDocEntry)}={Integer(request.BaseLine)}={request.BaseType}";
    }

    /// <summary>
    /// The document reference for a new order's header: entry, line and type, for the base types
    /// <c>K</c> and <c>V</c> with a document entry; otherwise none.
    /// </summary>
    private static string? HeaderBaseEntry(MrpOrderDB request)
    {
        // This mirrors ByOrderNumber, so a header with a BaseEntry also gets a ByOrderNumber.
        if (request.BaseType is not ("K" or "V") || request.BaseDocEntry is not > 0)
        {
            return null;
        }

        return $"{Integer(request.BaseDocEntry)}={Integer(request.BaseLine)}={request.BaseType}";
    }

    /// <summary>
    /// The order number reference: the document table (<c>ordr</c> for type <c>K</c>,
    /// <c>oinv</c> for type <c>V</c>), entry and line; none for other types or without an entry.
    /// </summary>
    internal static string? ByOrderNumber(MrpOrderDB request)
    {
        var order = request.BaseType switch { "K" => "ordr", "V" => "oinv", _ => null };
        if (order is null || request.BaseDocEntry is not > 0)
        {
            return null;
        }

        return $"{order}={Integer(request.BaseDocEntry)}={Integer(request.BaseLine)}";
    }

    private static void AddText(JsonObject target, string property, string? value)
    {
        // Whitespace-only values are left out like null, so the engine never receives a blank text
        // property.
        if (!string.IsNullOrWhiteSpace(value))
        {
            target[property] = value;
        }
    }

    private static void AddDate(JsonObject target, string property, DateTime? value)
    {
        if (value is { } date)
        {
            // Invariant culture keeps the slashes literal. A culture-specific date separator could
            // otherwise replace them.
            target[property] = date.ToString(EngineDateFormat, CultureInfo.InvariantCulture);
        }
    }

    private static void AddInteger(JsonObject target, string property, int? value)
    {
        if (value is not null)
        {
            target[property] = Integer(value);
        }
    }

    private static string Integer(int? value)
    {
        return value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
    }
}
