/*
 * Models a resource's current state as one of three sealed records, each fixing a one-letter
 * StatusCode, so callers can branch on either the record type or the code. Production and
 * interruption states must carry an employee and a start date, while waiting makes every field
 * optional. A separate DTO pairs a Total count with rows of employee, start, quantity made and
 * resource.
 */
using System;
using System.Collections.Generic;

namespace BeasBusiness.Models.Cockpit
{
	public abstract record ResourceStatusInfo
	{
		/// <summary>
		/// Computed per subtype (P, I, W) and never set by callers.
		/// </summary>
		public abstract string StatusCode { get; }
	}
	public sealed record ProductionStatusInfo : ResourceStatusInfo
	{
		public override string StatusCode => "P";
		public required string Employee { get; init; }
		public required DateTime StartDate { get; init; }
		public required string WOOperation { get; init; }
		public required string Item { get; init; }
	}
	public sealed record InterruptionStatusInfo : ResourceStatusInfo
	{
		public override string StatusCode => "I";
		public required string Employee { get; init; }
		public required DateTime StartDate { get; init; }
		public required string InterruptionID { get; init; }
		public required string InterruptionReason { get; init; }
	}
	public sealed record WaitingStatusInfo : ResourceStatusInfo
	{
		public override string StatusCode => "W";
		public string? Item { get; init; }
		public string? WOOperation { get; init; }
		public DateTime? StartDate { get; init; }
	}

	// DTO for WOOperation progression info
	public class WOOperationProgressionInfoDto
	{
		public int Total { get; set; }
		public List<WOOperationProgressionInfoResults> Results { get; set; } = new List<WOOperationProgressionInfoResults>();
	}

	public class WOOperationProgressionInfoResults
	{
		public string? Employee { get; set; }
		public DateTime? StartDate { get; set; }
		public decimal? QuantityMade { get; set; }
		public string? Resource { get; set; }
	}
}
