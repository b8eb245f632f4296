namespace ValdaVex.Controllers.RENRIZA.ResourceDowntimes
{
    /// <summary>
    /// Request body for starting an interruption.
    /// </summary>
    public record StartInterruptionRequest(
        string ReasonId,
        string? ReasonInfo,
        string PersonnelId,
        int? PlannedInternalNumber = default,
        bool? ForceNew = default,
        string? ResourceType = null);

    /// <summary>
    /// Request body for stopping an interruption.
    /// </summary>
    public record StopInterruptionRequest(
        string? PersonnelEndId,
        string? ReasonInfo,
        int? InternalNumber = default,
        string? ResourceType = null);
}
