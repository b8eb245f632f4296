namespace BeasBusiness.Others.Mrp;

/// <summary>
/// Resolves the MRP executable's service account for the caller.
/// </summary>
public interface IMrpRunCredentialsResolver
{
  /// <summary>
  /// There is no caller parameter, so the implementation has to find the caller itself.
  /// </summary>
  Task<MrpRunCredentials> ResolveAsync(CancellationToken ct);
}
