namespace BeasBusiness.Others.Mrp;

/// <summary>
/// Starts one MRP run for a scenario of a company database.
/// </summary>
public interface IMrpRunLauncher
{
  /// <summary>
  /// The caller supplies statusBeforeStart; the launcher is not asked to read it.
  /// </summary>
  Task StartAsync(int scenarioNr, string companyDb, string statusBeforeStart, CancellationToken ct);
}
