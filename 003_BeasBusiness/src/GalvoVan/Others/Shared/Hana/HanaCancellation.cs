/*
 * Chooses the cancellation token for a database command: when the provider name is HANA, the
 * caller's token is dropped.
 */
namespace BeasBusiness.Others.Shared.Hana;

public static partial class HanaCancellation
{
    /// <summary>
    /// Matching ignores case, so "hana" counts; a null provider gives false.
    /// </summary>
    public static bool IsHana(string provider) =>
        string.Equals(provider, "HANA", System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// For example, provider "Hana" returns CancellationToken.None, while any other name passes the
    /// token through unchanged.
    /// </summary>
    public static System.Threading.CancellationToken ForCommand(
        string provider,
        System.Threading.CancellationToken token) =>
        IsHana(provider) ? System.Threading.CancellationToken.None : token;
}
