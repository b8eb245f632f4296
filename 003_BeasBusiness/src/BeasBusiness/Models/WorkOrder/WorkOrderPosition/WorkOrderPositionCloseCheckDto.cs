/*
 * Result of checking whether a work order position can be closed, naming the blocking
 * sub-assemblies and how callers should react.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition;

public class WorkOrderPositionCloseCheckDto
{
    public required int DocEntry { get; set; }
    public required int LineNumber { get; set; }
    public bool CanClose { get; set; }
    public string? ReasonKey { get; set; }
    /// <summary>
    /// Not limited to the constants below; any string passes.
    /// </summary>
    public required string SubAssemblyBehaviour { get; set; }

    public string? ItemCode { get; set; }

    /// <summary>
    /// Both lists start as empty arrays, never null unless reassigned.
    /// </summary>
    public IReadOnlyList<int> OpenSubAssemblies { get; set; } = Array.Empty<int>();
	public IReadOnlyList<int> SubAssembliesWithTimeReceipts { get; set; } = Array.Empty<int>();

	public const string BehaviourBlock = "Block";
    public const string BehaviourWarn = "Warn";
    public const string BehaviourOfferToClose = "OfferToClose";
}
