/*
 * Reads BEAS tables for one batch, identified by item code and batch number, and turns the rows
 * into BatchTraceDocumentDto entries for the trace tree. QC orders are loaded through
 * QcOrderDocumentsQuery, collapsed to one row per order key and then mapped. Bin transfers are
 * filtered and ordered in the database, projected to BinTransferRow and then mapped with a signed
 * quantity. The injected context is the only state the two paths share.
 */
using System.Data;
using BeasBusiness.Data;
using BeasBusiness.Models.BatchTracing;
using BeasBusiness.Models.BinLocation;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

/// <summary>
/// Queries BEAS's own tables (not the SAP B1 DB) for the "beasPostings" parts of the tree:
/// the QC orders and the bin transfers of a batch.
/// </summary>
internal sealed partial class BatchTraceBeasPostings
{
    /// <summary>
    /// InspectionFlag is trimmed before it is compared with this, so a padded "F " still counts as
    /// finished.
    /// </summary>
    private const string InspectionFinished = "F";
    /// <summary>
    /// InOrOut value for an outgoing leg; any other value, null included, is treated as incoming.
    /// </summary>
    private const int BinOut = 1;

    private readonly BeasDbContext beasContext;

    public BatchTraceBeasPostings(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<List<BatchTraceDocumentDto>> QcOrdersAsync(string itemCode, string distNumber, CancellationToken ct)
    {
        List<QcOrderDocumentRow> rows = await QcOrderDocumentsQuery(beasContext, itemCode, distNumber)
            .ToListAsync(ct);

        // Rows with the same (ChargeId, DocumentNumber, NodeId) collapse to one document, and the
        // first row of each group wins, so which row is used follows the order the query returns.
        return rows
            .GroupBy(row => (row.ChargeId, row.DocumentNumber, row.NodeId))
            .Select(group => QcOrderDocument(group.First()))
            .ToList();
    }

    /// <summary>
    /// Each BEAS_BIN_JOURNAL row with a non-zero Instance is one transfer leg of the batch.
    /// </summary>
    public async Task<List<BatchTraceDocumentDto>> BinTransfersAsync(string itemCode, string distNumber, CancellationToken ct)
    {
        List<BinTransferRow> rows = await BinTransfersQuery(beasContext, itemCode, distNumber)
            .ToListAsync(ct);

        return rows.Select(BinTransfer).ToList();
    }

    /// <summary>
    /// Stays an IQueryable, so the filter, sort and projection all run as SQL; a null Instance and
    /// a zero Instance are both excluded. Sorting by TransNum and then TransLine keeps legs that
    /// share a CreateDate in a fixed order.
    /// </summary>
    internal static IQueryable<BinTransferRow> BinTransfersQuery(
        BeasDbContext context,
        string itemCode,
        string distNumber)
    {
        return context.BeasBinJournal
            .AsNoTracking()
            .Where(j => j.ItemCode == itemCode
                     && j.BatchNumber == distNumber
                     && j.Instance != null
                     && j.Instance != 0)
            .OrderBy(j => j.CreateDate)
            .ThenBy(j => j.TransNum)
            .ThenBy(j => j.TransLine)
            .Select(j => new BinTransferRow
            {
                TransLine = j.TransLine,
                CreateDate = j.CreateDate,
                InOrOut = j.InOrOut,
                Quantity = j.Quantity,
                WhsCode = j.WhsCode,
                BinCode = j.BinCode,
                StationId = j.StationId,
                PersonnelId = j.PersonnelId,
                BeasVersion = j.BeasVersion
            });
    }

    private static BatchTraceDocumentDto QcOrderDocument(QcOrderDocumentRow row)
    {
        // The pattern is false for null, zero and negative values; the three work-order fields are
        // then left null.
        bool isWorkOrderQc = row.WoDocEntry is > 0;
        bool inspectionFinished = row.InspectionFlag?.Trim() == InspectionFinished;

        return new BatchTraceDocumentDto
        {
            DocType = "QC",
            DocEntry = row.DocEntry,
            DocNum = row.ChargeId,
            LineNum = 0,
            DocDate = row.MeasuredAt,
            Quantity = row.Quantity ?? 0,
            WhsCode = row.WhsCode,
            CardCode = row.CardCode,
            CardName = row.CardName,
            Station = row.Station,
            BeasVersion = row.BeasVersion,
            QcOrderDocEntry = row.DocEntry,
            QcOrder = row.ChargeId,
            QcReleased = inspectionFinished && row.Release == 1,
            WorkOrderDocEntry = isWorkOrderQc ? row.WoDocEntry : null,
            WorkOrderLine = isWorkOrderQc ? row.WoLine : null,
            BomPosition = isWorkOrderQc ? row.BomPosition : null
        };
    }

    /// <summary>
    /// Each row is one transfer leg; an outgoing leg is reported with a negative quantity.
    /// </summary>
    private static BatchTraceDocumentDto BinTransfer(BinTransferRow row)
    {
        // A null quantity becomes 0 instead of failing. Example: Quantity 5 with InOrOut 1 gives
        // -5, while InOrOut 2 or null gives 5.
        decimal amount = row.Quantity ?? 0;

        return new BatchTraceDocumentDto
        {
            DocType = "BIN_TRANSFER",
            LineNum = row.TransLine,
            DocDate = row.CreateDate,
            Quantity = row.InOrOut == BinOut ? -amount : amount, //out: the from location vacates it
            WhsCode = row.WhsCode,
            ToLocation = row.BinCode?.Trim(),
            Station = row.StationId,
            BeasVersion = row.BeasVersion,
            PersonnelId = string.IsNullOrWhiteSpace(row.PersonnelId) ? null : row.PersonnelId.Trim()
        };
    }
}

/// <summary>
/// Flat row read from the QC order query; ChargeId, DocumentNumber and NodeId form the grouping key
/// in QcOrdersAsync.
/// </summary>
internal sealed class QcOrderDocumentRow
{
    public int? DocEntry { get; set; }

    public string? ChargeId { get; set; }

    public int DocumentNumber { get; set; }

    public string? NodeId { get; set; }

    public string? WhsCode { get; set; }

    public int? WoDocEntry { get; set; }

    public int? WoLine { get; set; }

    public int? BomPosition { get; set; }

    public string? CardCode { get; set; }

    public string? CardName { get; set; }

    public decimal? Quantity { get; set; }

    public string? Station { get; set; }

    public string? BeasVersion { get; set; }

    public DateTime? MeasuredAt { get; set; }

    public string? InspectionFlag { get; set; }

    public int? Release { get; set; }
}

/// <summary>
/// Filled only by the projection in BinTransfersQuery; every column is nullable, so a missing value
/// maps to null.
/// </summary>
internal sealed class BinTransferRow
{
    public int? TransLine { get; set; }

    public DateTime? CreateDate { get; set; }

    public int? InOrOut { get; set; }

    public decimal? Quantity { get; set; }

    public string? WhsCode { get; set; }

    public string? BinCode { get; set; }

    public string? StationId { get; set; }

    public string? PersonnelId { get; set; }

    public string? BeasVersion { get; set; }
}
