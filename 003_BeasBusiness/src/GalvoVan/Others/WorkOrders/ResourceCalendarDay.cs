namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// One day on a resource's calendar.
/// </summary>
/// <param name="TargetHours">Declared working hours.</param>
/// <param name="MachineOrPersonCount">Concurrent resources available that day.</param>
/// <param name="DayStartMinutes">Minutes after midnight the working window opens.</param>
/// <param name="DayEndMinutes">Minutes after midnight the working window closes.</param>
/// <param name="InterruptionMinutes">
/// Break/interruption time inside the window (coffee, morning meeting).
/// </param>
public readonly record struct ResourceCalendarDay(
    decimal TargetHours,
    decimal MachineOrPersonCount,
    int DayStartMinutes,
    int DayEndMinutes,
    int InterruptionMinutes)
{
    /// <summary>
    /// A day counts as working when there are hours to plan and at least one resource to plan
    /// for. Either being zero means there is nothing to schedule.
    /// </summary>
    public bool IsWorkingDay => TargetHours > 0m && MachineOrPersonCount > 0m;
}
