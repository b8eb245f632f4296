namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Ein Arbeitsgang für den Vorwärtskalender. Mehrmaschinenbetrieb und erweiterte
/// Ressourcen sind optional – ohne Angabe gilt eine Maschine und keine weitere Ressource.
/// </summary>
public sealed record SchedulingOperation(
    int PosId,
    int SortId,
    string Resource,
    decimal TargetMinutes,
    decimal SetupMinutes,
    decimal TransitDays,
    bool WithoutTime = false,
    bool External = false,
    bool CapacityCheck = false,
    MultiMachineAllocation? MultiMachine = null,
    IReadOnlyList<ParallelResource>? ParallelResources = null)
{
    /// <summary>
    /// Null means one machine and no extra resources, so callers never test for null.
    /// </summary>
    public MultiMachineAllocation EffectiveMultiMachine => MultiMachine ?? MultiMachineAllocation.None;
    public IReadOnlyList<ParallelResource> EffectiveParallelResources =>
        ParallelResources ?? Array.Empty<ParallelResource>();

    /// <summary>
    /// Die Arbeitsstelle, gefolgt von allen erweiterten Ressourcen, die den Tag
    /// einschränken (`NarrowsTheDay`).
    /// </summary>
    public IEnumerable<string> CalendarResources =>
        EffectiveParallelResources.Where(parallel => parallel.NarrowsTheDay)
            .Select(parallel => parallel.Code)
            .Prepend(Resource);
}

/// <summary>
/// Mehrmaschinenbetrieb einer Arbeitsstelle:
///
///   Mode = null oder "N" (keine RS) → eine Maschine
///   Mode = "J" (mit Anzahl)         → `Count` Maschinen (0 ⇒ die GESAMTE Stelle)
///   Mode = "P" (mit Prozent)        → `Count` Prozent der Maschinen (0 ⇒ 100)
/// </summary>
public sealed record MultiMachineAllocation(string Mode, decimal Count)
{
    /// <summary>Absolute Maschinenzahl.</summary>
    public const string ByCount = "J";
    /// <summary>Anteil der verfügbaren Kapazität in Prozent.</summary>
    public const string ByPercent = "P";

    /// <summary>Eine Maschine wie bisher – für jede nicht gepflegte Stelle.</summary>
    public static readonly MultiMachineAllocation None = new("N", 0m);

    /// <remarks>
    /// Kaufmännische Rundung auf eine Nachkommastelle statt Abschneiden.
    /// Unbekannte Modi ergeben `None`.
    /// </remarks>
    public static MultiMachineAllocation From(string? mode, decimal? count)
    {
        // Only the first character counts, so "Ja" reads as "J". An empty or null mode gives None.
        var normalized = mode?.Length > 0 ? mode[..1] : null;
        // The count is rounded half away from zero to one decimal, e.g. 2.45 becomes 2.5.
        var normalizedCount = Math.Round(count ?? 0m, 1, MidpointRounding.AwayFromZero);

        return normalized is ByCount or ByPercent
            ? new MultiMachineAllocation(normalized, normalizedCount)
            : None;
    }

    public bool IsActive => Mode is ByCount or ByPercent;

    /// <summary>
    /// Liefert die verfügbare Zeit der Stelle und die je Vorgang belegten Maschinen.
    /// </summary>
    public (decimal AvailablePerMachine, decimal MachineCount) Apply(
        decimal availablePerMachine,
        decimal machineCount)
    {
        if (!IsActive)
        {
            return (availablePerMachine, 1m);
        }

        decimal count = Count;

        if (Mode == ByCount)
        {
            // Anzahl: 0 ⇒ gesamte Stelle, mindestens 1, höchstens machineCount.
            if (count == 0m)
            {
                // A count of 0 takes the whole work centre. If machineCount is itself 0 or less,
                // the next check lifts it to 1.
                count = machineCount;
            }

            if (count <= 0m)
            {
                count = 1m;
            }

            // Clamping runs after the lower bound, so a machineCount below 1 can still push the
            // result below 1.
            if (count >= machineCount)
            {
                count = machineCount;
            }
        }
        else
        {
            // Prozent: 0 ⇒ 100 %, Anteil an der Maschinenzahl.
            if (count == 0m)
            {
                count = 100m;
            }

            // For example, 8 machines at 25 gives 8 / 100 * 25 = 2 machines.
            count = machineCount / 100m * count;
        }

        // A result of 0 (e.g. machineCount 0) still counts one machine per operation, while the
        // available time uses the unclamped count.
        decimal machinesTakenPerOperation = count == 0m ? 1m : count;

        return (availablePerMachine * count, machinesTakenPerOperation);
    }
}

/// <summary>
/// Erweiterte Ressource eines Arbeitsgangs mit Typ, prozentualem Anteil und Gruppe.
/// </summary>
public sealed record ParallelResource(
    string Code,
    string Type,
    decimal SharePercent,
    string Group,
    bool HasResourceMaster = true)
{
    /// <summary>Personalressource – die einzige, die auf den Anschlag zählt.</summary>
    public const string TypeResource = "A";
    /// <summary>Vorrichtung.</summary>
    public const string TypeTool = "W";

    public bool IsResource => Type == TypeResource;

    /// <summary>
    /// Schränkt diese Zeile den Tag ein? Nur eine Personalressource mit 100 %
    /// Anteil und vorhandenem Ressourcenstamm.
    /// </summary>
    public bool NarrowsTheDay => IsResource && SharePercent == 100m && HasResourceMaster;
}
