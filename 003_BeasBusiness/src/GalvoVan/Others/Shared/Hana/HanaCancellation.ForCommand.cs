namespace BeasBusiness.Others.Shared.Hana;

// Commands on HANA never receive the caller's cancellation token; other providers do.
public static partial class HanaCancellation
{
    /// <summary>
    /// The comparison ignores case; a null provider is never HANA.
    /// </summary>
    public static bool IsHana(string? provider) =>
        string.Equals(provider, "HANA", StringComparison.OrdinalIgnoreCase);

    public static CancellationToken ForCommand(string? provider, CancellationToken token) =>
        IsHana(provider) ? CancellationToken.None : token;
}
