using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BatchTracing;

/// <summary>
/// Batch lookup parameters for the composite batch-trace endpoint
/// (/batches/{itemCode}/{sysNumber}/{distNumber}/trace): which batch to trace
/// and the trace-specific direction/area and reference parameters.
/// </summary>
public class BatchTraceRequestDto
{
    /// <summary>Item code and system number (SAP OBTN.ItemCode / SysNumber) identify the batch together with DistNumber.</summary>
    /// <example>41-0175-00/GX</example>
    [Required, StringLength(50)]
    public required string ItemCode { get; set; }


    /// <summary>Leg of the trace to serve: <c>madeFrom</c> — the issues that fed this batch (root-ward); <c>usedIn</c> — the receipts/movements it was rolled into (downstream).</summary>
    [RegularExpression("^(madeFrom|usedIn)$")]
    public string Direction { get; set; } = "madeFrom";

    /// <summary>Area the trace follows: <c>direct</c> — only the batch's own documents; <c>indirect</c> — also the full upstream (root-ward) and downstream (leaf-ward) BOM subtree; <c>all</c> — both.</summary>
    [RegularExpression("^(all|direct|indirect)$")]
    public string Area { get; set; } = "all";

    /// <summary>
    /// BEAS_LAGERBEWEGUNGEN.SYSBATCHID — identifies the batch together with
    /// ItemCode and DistNumber.
    /// </summary>
    /// <example>18</example>
    public int SysNumber { get; set; }

    /// <summary>
    /// OBTN.DistNumber — the batch's internal identifier, unique only within an item.
    /// </summary>
    /// <example>GX</example>
    [Required, StringLength(50)]
    public required string DistNumber { get; set; }
}
