using System.Diagnostics;

namespace BeasBusiness.Others.Mrp;

/// <summary>
/// Starts a process from a <see cref="ProcessStartInfo"/>.
/// </summary>
public interface IMrpRunProcessStarter
{
  /// <summary>
  /// The caller owns the returned process and must dispose it.
  /// </summary>
  IMrpRunProcess Start(ProcessStartInfo startInfo);
}
