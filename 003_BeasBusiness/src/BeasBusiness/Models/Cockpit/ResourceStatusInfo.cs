/*
 * Models a resource's current state as one of three sealed records: production, interruption or
 * waiting. Each one returns a fixed one-letter StatusCode through the abstract base. Production
 * and interruption records must be created with an employee, a start date and their details. A
 * waiting record leaves its item, operation and start date optional.
 */
namespace BeasBusiness.Models.Cockpit;

public abstract record ResourceStatusInfo
{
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
