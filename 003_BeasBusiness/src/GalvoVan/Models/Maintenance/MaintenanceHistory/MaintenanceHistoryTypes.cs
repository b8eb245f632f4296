namespace BeasBusiness.Models.Maintenance.MaintenanceHistory;

/// <summary>
/// Constant codes kept separate from the VIEW-backed <c>nvarchar</c> <c>HistoryCode</c>
/// string names, so the two can't silently drift apart.
/// </summary>
internal static class MaintenanceHistoryTypes
{
    // Integer type codes, matching beas18's Instandhaltung_HistorieArt enumeration.
    public const int ComponentReplaced     =  1;
    /// <summary>
    /// There is no code 3, so don't renumber these to close the gap. The values must match the
    /// stored integer codes.
    /// </summary>
    public const int ServiceCallCreated    =  2;
    public const int WorkOrderCreated      =  4;
    public const int ActivityCreated       =  5;
    public const int InterruptionCreated   =  6;
    public const int MaintenanceOrderCreated = 7;
    /// <summary>
    /// This is the only negative code, so it cannot collide with the positive creation codes above.
    /// </summary>
    public const int CounterChanged        = -1;
}
