namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Why a single work order was refused, reported back through
/// <c>WorkOrderPlanningDispatchMatchingPlugin.ProcessResult.WorkOrders[].RefuseReason</c>.
/// </summary>
public enum DispatchRefusal
{
    /// <summary>
    /// No refusal — the work order fits, or its reaction pushed it and the placement
    /// spills past the horizon; both leave the column empty (the caller tells them
    /// apart from the position flag). Pairs with
    /// <c>WorkOrderDispatchBlocker.None</c> in [WorkOrderBlockerEnums.cs](Models/WorkOrder/WorkOrderBlockerEnums.cs).
    /// </summary>
    None,

    /// <summary>
    /// The work order is not eligible for scheduling at all (not disposed, already
    /// closed, not automatically scheduled, visibility-locked against the caller, or
    /// already planned by the APS). The dispatch dialog's own eligibility check catches
    /// this first, so the server hitting it means the list was stale — rare.
    /// </summary>
    NotEligible,

    /// <summary>
    /// The work order's scheduling method is lead-time scheduling, not capacity planning.
    /// Checked before everything else the engine could refuse it for, because the engine
    /// would still book a lead-time work order into the capacity plan by mistake.
    /// </summary>
    LeadTimeMethod,

    /// <summary>
    /// The work order carries one of the scheduling features the C# engine does not
    /// implement yet (today: capacity check required), and the setting asking for it is
    /// switched on for the company. The dialog's own feature check catches this first,
    /// so the server hitting it means the recording was stale.
    /// </summary>
    UnportedFeature,

    /// <summary>
    /// Placed, but the run extends past the scheduling horizon, so
    /// <c>POST workOrders/planning/dispatch/process</c> gives up on it rather than
    /// scheduling it only part-way.
    /// </summary>
    DoesNotFit,
}

/// <summary>One scheduling feature switched on for the company, reported under
/// <c>WorkOrderPlanningDispatchMatchingPlugin.ProcessResult.Unported</c> when the
/// dispatch screening is asked to check for it.</summary>
public enum SchedulingRefusal
{
    /// <summary>No unported scheduling feature.</summary>
    None = 0,

    /// <summary>
    /// The capacity check is required: a capacity that does not fit would have to be
    /// recorded on the position, and the C# engine cannot yet tell which capacities
    /// failed the check.
    /// </summary>
    CapacityCheckRequired = 2,

    /// <summary>
    /// A process without a capacity limit ("not required" in the X1 column) would be
    /// scheduled across a day or shift boundary. The C# engine only models a fixed day
    /// and shift model, so the dispatch dialog's own setting check catches this and the
    /// dispatch stays enabled — but a client that screens or dispatches against a setting
    /// the dialog never saw could still hit this refusal from the fit check.
    /// </summary>
    MultiDaySpill = 1,
}
