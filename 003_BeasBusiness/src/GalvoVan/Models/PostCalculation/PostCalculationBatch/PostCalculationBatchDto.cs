namespace BeasBusiness.Models.PostCalculation.PostCalculationBatch;

using System;
using global::System.Collections.Generic;
using global::System.ComponentModel.DataAnnotations;

/// <summary>
/// Result of running a post-calculation batch over one or more order positions.
/// Positions that were not calculated are reported back in <see cref="Skipped"/>
/// with a reason.
/// </summary>
public class PostCalculationBatchDto
{
    /// <summary>
    /// Identifies the run that was executed, so the caller can fetch its results afterwards.
    /// </summary>
    public required int CalcHeaderId { get; set; }
    public required int CalcNrId { get; set; }

    /// <summary>Valuation date the batch ran with.</summary>
    public DateTime CalcDate { get; set; }

    /// <summary>Number of positions successfully calculated.</summary>
    public int Calculated { get; set; }

    /// <summary>Positions that were not calculated, each with the reason why.</summary>
    public IReadOnlyList<PostCalculationSkippedPositionDto> Skipped { get; set; } = [];
}

/// <summary>One position a batch run could not calculate, and why.</summary>
public class PostCalculationSkippedPositionDto
{
    /// <summary>
    /// Matches the DocEntry and LineNumber key of the result rows, so a skipped position can be
    /// traced to its order line.
    /// </summary>
    public required int DocEntry { get; set; }
    public required int LineNumber { get; set; }

    /// <summary>Plain-English reason the position was skipped.</summary>
    public required string Reason { get; set; }

    /// <summary>
    /// Machine-readable counterpart to Reason, filled in with ReasonParameters; may be null when
    /// only the plain text is given.
    /// </summary>
    public string? ReasonCode { get; set; }

    /// <summary>
    /// Defaults to an empty dictionary so consumers never have to check for null.
    /// </summary>
    public IReadOnlyDictionary<string, object> ReasonParameters { get; set; } = new Dictionary<string, object>();
}

/// <summary>Request body for running a post-calculation batch.</summary>
public class PostCalculationBatchRequestDto
{
    /// <summary>Id of the saved calculation header (schema) to apply.</summary>
    [Required]
    [Range(1, int.MaxValue)]
    public int CalcHeaderId { get; set; }
}
