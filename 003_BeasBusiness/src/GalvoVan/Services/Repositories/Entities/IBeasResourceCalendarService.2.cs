namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Resource-calendar (<c>X_RessourcenKalender</c>) regeneration.
/// </summary>
public interface IBeasResourceCalendarService
{
    /// <summary>
    /// Regenerate the overrides for <paramref name="resourceCode"/> across
    /// <c>[fromDate, toDate]</c>.
    /// </summary>
    /// <param name="aggregateGroup">
    /// When <c>true</c>, after the resource is regenerated this re-AND-s the
    /// over the resource's production group across
    /// the same range.
    /// </param>
    Task RegenerateAsync(string resourceCode, DateTime fromDate, DateTime toDate, string currentUser, bool aggregateGroup = true);

    /// <summary>
    /// Group aggregation: AND components (<c>BASPlantID = 89</c>; the
    /// group processes <c>BASPlantID 91..98</c> resources in port) by
    /// one surfacing of per-member facts.
    /// </summary>
    Task AggregateGroupAsync(string groupCode, DateTime fromDate, DateTime toDate);

    /// <summary>
    /// 'What could also happen' server trigger: recompute <paramref name="resourceCode"/>'s
    /// over its materialization window (<c>MIN(today, A_Ressourcen.HorizontVon)</c>
    /// to <c>MAX(today, A_Ressourcen.HorizontBis)</c>) through the regenerate
    /// cycle. A no-op when the resource already has overrides and the horizon
    /// has not grown; a head datapoint fans out to the companion's global
    /// pool; a capacity-group companion recomputes through its members;
    /// a member recomputes via <see cref="AggregateGroupAsync"/>.
    /// </summary>
    Task RecomputeAsync(string resourceCode, string currentUser);

    /// <summary>
    /// The computation horizon END a <c>&lt;schedulefirst&gt;</c>/<c>&lt;schedulefirsth&gt;</c>
    /// write needs — the recompute window's end, <c>MAX(fromDate, ressource.HorizontBis)</c>,
    /// pool-aware (a head resource reads the device's
    /// companion, else its global pool).
    /// </summary>
    Task<DateTime> GetHorizonEndAsync(DateTime fromDate);
}
