namespace BeasBusiness.Models.BatchTracing;

// The tree walked from one batch or serial number plus its deliveries. Truncated means a cap ran out
// first and the tree is partial.
public class BatchTraceResultDto
{
    /// <summary>
    /// Both lists default to empty arrays, so an empty trace serializes as empty lists rather than
    /// null.
    /// </summary>
    public IReadOnlyList<BatchTraceNodeDto> Nodes { get; set; } = Array.Empty<BatchTraceNodeDto>();
    public IReadOnlyList<BatchTraceDeliveryDto> Deliveries { get; set; } = Array.Empty<BatchTraceDeliveryDto>();
    public bool Truncated { get; set; }
    /// <summary>
    /// MaxLevel and MaxRows echo the caps the walk ran under, so a caller can tell which limit
    /// Truncated refers to.
    /// </summary>
    public int MaxLevel { get; set; }
    public int MaxRows { get; set; }
}
