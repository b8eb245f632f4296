namespace BeasBusiness.Models.LegacyApi;

public class LegacyApiSettings
{
    /// <summary>
    /// Default install path, overridable through configuration binding.
    /// </summary>
    public string ExecutablePath { get; set; } = @"C:\Program Files\beas software\beas\beas.exe";
    /// <summary>
    /// Starting port for instances; with 10 per company ports run upward from 50200.
    /// </summary>
    public int BasePort { get; set; } = 50200;
    public int MaxInstancesPerCompany { get; set; } = 10;
    public int RequestTimeoutSeconds { get; set; } = 60;
    public int StartupTimeoutSeconds { get; set; } = 30;
    /// <summary>
    /// Defaults to 0 when not configured.
    /// </summary>
    public int DebugPort { get; set; }
    /// <summary>
    /// How long an MRP run (beas.exe mrpcalc=...) may take before it is killed.
    /// </summary>
    public int MrpRunTimeoutMinutes { get; set; } = 120;
}
