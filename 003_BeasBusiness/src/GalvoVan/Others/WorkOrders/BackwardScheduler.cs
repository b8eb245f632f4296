namespace BeasBusiness.Others.WorkOrders;

/// <summary>One slice of a reservation: the stretch of time occupying a single day.</summary>
/// <param name="Start">First minute reserved on that day</param>
/// <param name="End">Last minute reserved on that day</param>
/// <param name="Minutes">Minutes reserved on that day</param>
public sealed record ReservationSlice(DateTime Start, DateTime End, int Minutes);

/// <summary>One operation placed by the backward scheduler.</summary>
/// <remarks>
/// <list type="bullet">
/// <item><c>TotalStartDate</c> = start of the transit reserved before the operation; <c>TotalEndDate</c> = the anchor the operation was placed back from.</item>
/// <item><c>StartDate</c> = start of the operation's own reservation.</item>
/// <item><c>EndDate</c> = end of the operation's own reservation.</item>
/// </list>
/// <c>RowNumber</c> numbers the rows in the order the backward pass placed them.
/// </remarks>
public sealed record ScheduledOperation(int PosId, string Resource, int RowNumber,
    DateTime TotalStartDate, DateTime StartDate, DateTime EndDate, DateTime TotalEndDate,
    DateTime WaitStartDate, DateTime WaitEndDate, DateTime TransferStartDate, DateTime TransferEndDate,
    int DurationMinutes, bool External, IReadOnlyList<ReservationSlice> Reservations);

/// <summary>Outcome of a backward scheduling pass.</summary>
/// <param name="Refusal">Why the pass refused, or <c>None</c> when scheduled</param>
/// <param name="Operations">Placed operations, in the order they were placed</param>
/// <param name="StartDate">Earliest operation StartDate, or null when there are none</param>
/// <param name="EndDate">Latest operation TotalEndDate, or null when there are none</param>
public sealed record SchedulingResult(SchedulingRefusal Refusal,
    IReadOnlyList<ScheduledOperation> Operations, DateTime? StartDate, DateTime? EndDate)
{
    public bool Scheduled => Refusal == SchedulingRefusal.None;
}

/// <summary>
/// Backward-pass scheduler under infinite resources: the last operation is reserved first,
/// walking back in time until its duration is met, then the operation before it is reserved
/// as late as possible, ending where the later one (and its transit) started.
/// </summary>
/// <remarks>
/// <para>
/// Ordering: operations are ordered by <see cref="SchedulingOperation.SortId"/> ascending, with
/// <see cref="SchedulingOperation.PosId"/> descending as tie-breaker, and walked from the last
/// to the first.
/// </para>
/// <para>
/// Each operation's own timing comes from <see cref="SchedulingOperation.TargetMinutes"/> plus
/// its setup minutes; the transit before it from the preceding operation's
/// <see cref="SchedulingOperation.TransitDays"/>, reserved on the preceding operation's resource
/// over full 24-hour days. Operations without time take no calendar time and are stamped with
/// the current anchor.
/// </para>
/// </remarks>
public static class BackwardScheduler
{
    /// <summary>
    /// This constant is one full day in minutes. Transit days are converted with it, and FullDay
    /// uses it as its working window.
    /// </summary>
    private const int MinutesPerDay = 1440;
    /// <summary>23:59 of the delivery date — the anchor the backward pass starts from</summary>
    private const int SeedMinuteOfDay = 1439;
    /// <summary>Safety bound on the number of days walked back</summary>
    private const int MaxDaysBack = 730;

    /// <summary>
    /// Backward-schedule a set of operations against the given resource calendar.
    /// </summary>
    /// <param name="deliveryDate">Delivery date the backward pass is anchored to (time-of-day ignored)</param>
    /// <param name="operations">All operations of one expanded order (operation sort ids already resolved)</param>
    /// <param name="calendar">Resource day lookup: (resource code, calendar day at midnight) → day</param>
    /// <returns>The placed operations, or a refusal. Never throws for domain failures.</returns>
    public static SchedulingResult Schedule(DateTime deliveryDate,
        IReadOnlyList<SchedulingOperation> operations,
        Func<string, DateTime, ResourceCalendarDay> calendar)
        => ScheduleFrom(deliveryDate.Date.AddMinutes(SeedMinuteOfDay), operations, calendar);

    /// <summary>
    /// Backward-schedule a set of operations against the given resource calendar, anchored at
    /// an explicit instant rather than a delivery date.
    /// </summary>
    /// <param name="seed">Instant the backward walk starts from</param>
    /// <param name="operations">All operations of one expanded order</param>
    /// <param name="calendar">Resource day lookup: (resource code, calendar day at midnight) → day</param>
    /// <returns>The placed operations, or a refusal. Never throws for domain failures.</returns>
    public static SchedulingResult ScheduleFrom(DateTime seed,
        IReadOnlyList<SchedulingOperation> operations,
        Func<string, DateTime, ResourceCalendarDay> calendar)
    {
        ArgumentNullException.ThrowIfNull(operations);
        ArgumentNullException.ThrowIfNull(calendar);

        // An empty order counts as scheduled, with no dates.
        if (operations.Count == 0)
            return new SchedulingResult(SchedulingRefusal.None, Array.Empty<ScheduledOperation>(), null, null);

        // A single operation that requires a capacity check refuses the whole order, and nothing
        // is placed.
        if (operations.Any(o => o.CapacityCheck))
            return new SchedulingResult(SchedulingRefusal.CapacityCheckRequired,
                Array.Empty<ScheduledOperation>(), null, null);

        // Ascending sort id, descending pos; the walk runs from the end of this list backwards.
        var ordered = operations
            .OrderBy(o => o.SortId).ThenByDescending(o => o.PosId)
            .ToList();

        var placed_operations = new List<ScheduledOperation>(ordered.Count);
        var anchor = seed;

        for (var index = ordered.Count - 1; index >= 0; index--)
        {
            var op = ordered[index];
            // Fractional minutes are truncated, so 90.9 target plus 0 setup books 90 minutes.
            // Operations marked WithoutTime take no calendar time, whatever their minutes say.
            int duration = op.WithoutTime ? 0 : (int)decimal.Truncate(op.TargetMinutes + op.SetupMinutes);

            DateTime start, end;
            var slices = new List<ReservationSlice>();
            if (duration == 0)
            {
                start = anchor;
                end = anchor;
            }
            else if (!TryReserveBackwards(op.Resource, anchor, duration, calendar,
                    op.EffectiveMultiMachine, op.EffectiveParallelResources, out start, out end, out slices))
                return new SchedulingResult(SchedulingRefusal.MultiDaySpill, Array.Empty<ScheduledOperation>(), null, null);

            // The preceding operation's transit, reserved back from the exact start of this one.
            int transitMinutes = index > 0
                ? (int)decimal.Truncate(ordered[index - 1].TransitDays * MinutesPerDay)
                : 0;
            // Both transfer instants default to the operation's start. An operation with no
            // transit before it then reports a zero-length transfer at that start.
            DateTime transferEnd = start, transferStart = transferEnd;
            if (transitMinutes > 0)
            {
                // Transit is booked on the FullDay calendar with a single resource, so weekends
                // and shift windows never stretch it. For example, 1.5 days is 2160 minutes, which
                // is 1440 on one day and 720 on the day before.
                if (!TryReserveBackwards(ordered[index - 1].Resource, transferEnd, transitMinutes,
                    FullDay, MultiMachineAllocation.None,
                    Array.Empty<ParallelResource>(), out transferStart, out _,
                    out _))
                    return new SchedulingResult(SchedulingRefusal.MultiDaySpill, Array.Empty<ScheduledOperation>(), null, null);
            }

            // RowNumber counts in placement order, so the last operation in sort order gets row 1.
            // TotalEndDate and the wait fields all carry the anchor this operation was placed back
            // from.
            placed_operations.Add(new ScheduledOperation(op.PosId, op.Resource, placed_operations.Count + 1,
                transferStart, start, end, anchor, anchor, anchor, transferStart, transferEnd, duration, op.External, slices));

            // The next operation back must end where this one's transit began. When there is no
            // transit, that is this operation's own start.
            anchor = transferStart;
        }

        // The overall start is the earliest operation StartDate, not TotalStartDate. Transit
        // before the first placed operation is therefore not part of it, though the first
        // operation in the list has none.
        var earliest = placed_operations.Count == 0 ? null : (DateTime?)placed_operations.Min(o => o.StartDate);
        var latest = placed_operations.Count == 0 ? null : (DateTime?)placed_operations.Max(o => o.TotalEndDate);
        return new SchedulingResult(SchedulingRefusal.None, placed_operations, earliest, latest);
    }

    /// <summary>
    /// A calendar in which every day is a full 24-hour working day with a single resource,
    /// used for transit time.
    /// </summary>
    private static ResourceCalendarDay FullDay(string resource, DateTime date)
        => new ResourceCalendarDay(24, 1m, 0, MinutesPerDay, 0);

    /// <summary>
    /// Reserves <paramref name="minutes"/> of one resource backwards from <paramref name="entry"/>,
    /// day by day, honouring the resource's own calendar. The reservation's end is the end of the
    /// first day's usable window that received any minutes.
    /// </summary>
    /// <param name="multiMachine">
    /// How additional machines or people working the same operation simultaneously scale the
    /// day's target minutes and the count that consumes the remaining minutes at once.
    /// <see cref="MultiMachineAllocation.None"/> keeps the usual single resource.
    /// </param>
    private static bool TryReserveBackwards(string resource, DateTime entry, int minutes,
        Func<string, DateTime, ResourceCalendarDay> calendar, MultiMachineAllocation multiMachine,
        IReadOnlyList<ParallelResource> parallelResources,
        out DateTime start, out DateTime end, out List<ReservationSlice> slices)
    {
        int remaining = minutes;
        var day = entry.Date;
        DateTime cursor = entry;
        start = entry;
        end = entry;
        slices = new List<ReservationSlice>();

        // Days that are not working days, or that have no usable window, still count toward the
        // 730-day bound. If the bound is exhausted, the method returns false, and the caller
        // refuses with MultiDaySpill.
        for (var step = 0; step < MaxDaysBack; step++)
        {
            var calendarDay = NarrowToParallelResources(calendar(resource, day), parallelResources, day, calendar);
            var dayStart = day.AddMinutes(calendarDay.DayStartMinutes);
            var dayEnd = day.AddMinutes(calendarDay.DayEndMinutes);
            var (effectiveHours, effectiveCount) = multiMachine.Apply(
                calendarDay.TargetHours * 60, calendarDay.MachineOrPersonCount);

            // Only the first day is cut off at the entry instant. On every earlier day the cursor
            // is the following midnight, so the day's own end applies.
            var usableEnd = cursor > dayEnd ? dayEnd : cursor;
            if (usableEnd > dayStart && calendarDay.IsWorkingDay)
            {
                // The cast drops any partial minute of the usable window.
                decimal usableMinutes = (int)(usableEnd - dayStart).TotalMinutes;
                // Capped at the day's own target window — a resource with several machines works
                // more of it at once, never more of the clock.
                if (usableMinutes * effectiveCount > effectiveHours)
                    usableMinutes = SchedulingTime.RoundToMinutes(effectiveHours / effectiveCount);

                if (usableMinutes * effectiveCount >= remaining)
                {
                    // Several machines share the remaining minutes. For example, 300 remaining
                    // with a count of 2 starts 150 minutes before usableEnd.
                    int startsAt = SchedulingTime.RoundToMinutes(remaining / effectiveCount);
                    var spanStart = usableEnd.AddMinutes(-startsAt);
                    // The reservation's end is fixed by the first day that took minutes, which is
                    // the latest day. Days that took none leave it unset.
                    if (slices.Count == 0) end = usableEnd;
                    start = spanStart;
                    slices.Add(new(spanStart, usableEnd, remaining));
                    return true;
                }

                int consumedMinutes = SchedulingTime.RoundToMinutes(usableMinutes * effectiveCount);
                if (consumedMinutes > 0)
                {
                    if (slices.Count == 0) end = usableEnd;
                    start = dayStart;
                    slices.Add(new(dayStart, usableEnd, consumedMinutes));
                }
                // The remainder is rounded to whole minutes. A rounding that reaches zero or below
                // ends the walk successfully.
                remaining = SchedulingTime.RoundToMinutes(remaining - usableMinutes * effectiveCount);
                if (remaining <= 0) return true;
            }

            day = day.AddDays(-1);
            // The cursor moves to the end of the new day (the next midnight), so that whole day's
            // window is usable.
            cursor = day.AddMinutes(MinutesPerDay);
        }

        return false;
    }

    /// <summary>
    /// Applies every parallel resource's calendar to this day, so the operation spans the
    /// narrowest day of any of the resources it runs in parallel on. The day's effective window
    /// is the intersection — later wake, earlier sleep — and the single operation can use at most
    /// the machines and people available across its resources.
    /// </summary>
    /// <param name="day">The day as the operation's own resource sees it</param>
    /// <param name="parallelResources">The other resources working the same operations</param>
    /// <param name="date">Calendar day at midnight, for the parallel resources' calendars</param>
    private static ResourceCalendarDay NarrowToParallelResources(ResourceCalendarDay day,
        IReadOnlyList<ParallelResource> parallelResources, DateTime date,
        Func<string, DateTime, ResourceCalendarDay> calendar)
    {
        var narrowed = day;
        foreach (var parallel in parallelResources)
        {
            // Parallel resources that do not narrow the day are ignored entirely, including their
            // machine counts.
            if (!parallel.NarrowsTheDay) continue;
            var parallelDay = calendar(parallel.Code, date);
            narrowed = narrowed with
            {
                TargetHours = Math.Min(narrowed.TargetHours, parallelDay.TargetHours),
                MachineOrPersonCount = Math.Min(narrowed.MachineOrPersonCount, parallelDay.MachineOrPersonCount),
                DayStartMinutes = Math.Max(narrowed.DayStartMinutes, parallelDay.DayStartMinutes),
                DayEndMinutes = parallelDay.DayEndMinutes > 0
                    ? Math.Min(narrowed.DayEndMinutes, parallelDay.DayEndMinutes)
                    : narrowed.DayEndMinutes
            };
        }
        return narrowed;
    }
}
