using System.Diagnostics.CodeAnalysis;

namespace BeasBusiness.Models.Account;

[SuppressMessage("Performance", "CA1819")]
public class GlAccountDto
{
    /// <summary>
    /// Required, so an account can never be built without a code even though the entity's code
    /// column is nullable.
    /// </summary>
    public required string AcctCode { get; set; }
    public string? FormatCode { get; set; }
    public string? DisplayCode { get; set; }
    public string? AcctName { get; set; }
    public bool Postable { get; set; }
    public bool IsWipAccount { get; set; }
}

/// <summary>
/// Recognised values for the SAP <c>OACT.U_beas_wip</c> flag column (<c>"1"</c>, <c>"J"</c>,
/// <c>"Y"</c>, <c>"T"</c> in either case). Centralising the comparison here keeps every
/// read/write path in agreement.
/// </summary>
internal static class GlAccountWipFlag
{
    /// <summary>
    /// The list holds exact-case entries because the lookup is ordinal; adding a new flag letter
    /// means listing both cases.
    /// </summary>
    public static readonly string[] Values = { "1", "J", "j", "Y", "y", "T", "t" };

    /// <summary>
    /// Trims before comparing, so " Y" counts as set; null, an empty string and any other letter
    /// count as unset.
    /// </summary>
    public static bool IsSet(string? value)
        => value is not null && Array.IndexOf(Values, value.Trim()) >= 0;
}
