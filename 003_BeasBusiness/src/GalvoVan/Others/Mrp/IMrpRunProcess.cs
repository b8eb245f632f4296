namespace BeasBusiness.Others.Mrp;

/// <summary>
/// A running MRP executable: its id, its exit code, how to wait on it and how to kill it.
/// </summary>
public interface IMrpRunProcess : IDisposable
{
  /// <summary>
  /// This extends IDisposable, so whoever starts the process owns it and must dispose it.
  /// </summary>
  int Id { get; }
  int ExitCode { get; }
  Task WaitForExitAsync(CancellationToken ct);
  void Kill();
}
