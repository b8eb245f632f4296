/*
 * Holds plain row types for batch tracing, each a flat set of query columns. Posting pairs a
 * mapped document with the SAP document type and entry it came from. LogRow, QcOrderBaseRow,
 * TimeReceiptRow and WorkOrderPositionRow carry raw values with no logic of their own.
 */
using BeasBusiness.Models.BatchTracing;

namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

/// <summary>
/// One SAP movement that posted into a batch, with the SAP document it belongs to.
/// </summary>
internal sealed class Posting
{
    /// <summary>
    /// Required, so a Posting can't be created without its document.
    /// </summary>
    public required BatchTraceDocumentDto Document { get; init; }

    public int SapDocType { get; init; }

    public int SapDocEntry { get; init; }

    /// <summary>
    /// The only Posting member with a setter, so the flag can be set after the Posting is created.
    /// </summary>
    public bool IsBatchTransfer { get; set; }
}

internal sealed class LogRow
{
    public int DocType { get; set; }

    public int DocEntry { get; set; }

    public int DocLine { get; set; }

    public int? DocNum { get; set; }

    public DateTime? DocDate { get; set; }

    public string? CardCode { get; set; }

    public string? CardName { get; set; }

    public string? WhsCode { get; set; }

    public decimal? Quantity { get; set; }
}

internal sealed class QcOrderBaseRow
{
    public string? BaseType { get; set; }

    public int? BaseDocEntry { get; set; }

    public int? DocEntry { get; set; }
}

internal sealed class TimeReceiptRow
{
    public int DocEntry { get; set; }

    public int Id { get; set; }

    public string? ResourceId { get; set; }
}

internal sealed class WorkOrderPositionRow
{
    public int DocEntry { get; set; }

    public int LineNumber { get; set; }

    public string? SalesOrder { get; set; }

    public string? CustomerId { get; set; }

    public string? CustomerName { get; set; }

    public string? ItemCode { get; set; }
}
