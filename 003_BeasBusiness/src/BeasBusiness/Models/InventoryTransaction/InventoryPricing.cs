namespace BeasBusiness.Models.InventoryTransaction;

/// <summary>
/// How stock leaving the books is valued.
/// </summary>
internal static class InventoryPricing
{
    public const string Average = "D";
    public const string LastEvaluation = "E";
    public const string Calculation = "K";
    public const string Standard = "S";

    /// <summary>FIFO layers are split out of the book regardless of the pricing default.</summary>
    public const string Fifo = "F";

    /// <summary>Setup keys holding the pricing for made and for bought items.</summary>
    public const string MakeSetting = "mw_zubuchen_price_e";
    public const string BuySetting  = "mw_zubuchen_price_k";
    /// <summary>
    /// Only an exact "M" after trimming counts as made; null, empty or any other value falls to the
    /// buy setting.
    /// </summary>
    private const string MakeProcurement = "M";

    /// <summary>
    /// The setting governing the pricing for this procurement method.
    /// </summary>
    public static string SettingFor(string procurementMethod) {
      return procurementMethod?.Trim() == MakeProcurement
        ? MakeSetting : BuySetting;
    }

    /// <summary>
    /// Resolves the pricing code from the setup value (first letter, trimmed, upper case;
    /// empty = last evaluation) and the item's valuation method.
    /// </summary>
    public static string Resolve(bool continuousInventory, string setupValue,
        string valuationMethod = null, bool takesOut = false) {
      string setting = (setupValue ?? "").Trim();
      // Only the first letter counts, so a setup value of "durchschnitt" resolves to "D".
      string code = setting.Length == 0 ? LastEvaluation : setting[..1].ToUpperInvariant();

      // With continuous inventory, a standard-valued item or stock that is taken out
      // goes at the item's own valuation rather than the setup's pricing.
      string method = (valuationMethod ?? "").Trim().ToUpperInvariant();
      // This override runs before the check below, so such items always go through the
      // valuation-method switch.
      if (continuousInventory && (method == Standard || takesOut)) code = Average;

      // Any code other than average is returned as is, with no check against the known constants.
      if (code != Average) return code;

      // Empty or "A" gives average, "F" gives FIFO, and any other method gives standard. Example:
      // average with method "S" resolves to "S".
      return method switch {
        ""  or "A"     => Average,
        Fifo           => Fifo,
        _              => Standard,
      };
    }
}
