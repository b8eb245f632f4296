namespace BeasBusiness.Others.Configurator;

// Production data source for the configurator formula evaluator. Implements the consumer-defined,
// null-returning ICaftDataSource.
//
// Every value is read before the engine runs and injected here; the engine itself stays database-free.
internal sealed class CaftDataSource : ICaftDataSource
{
    // The item-master rows the formulas may read, keyed by item code.
    private readonly IReadOnlyDictionary<string, CaftItemSnapshot> items;

    // Position parameters, keyed by DOCENTRY|LINENUM|PARAMETER, the name already trimmed. A miss is an empty entry.
    private readonly IReadOnlyDictionary<string, string> positionParameters;

    // Item parameters, keyed by ITEMCODE|PARAMETER, both trimmed.
    private readonly IReadOnlyDictionary<string, string> itemParameters;

    // The last confirmed value of a variable, keyed DOCENTRY|LINENUM|VARIABLE.
    private readonly IReadOnlyDictionary<string, string> rememberedAnswers;

    internal CaftDataSource(
        IReadOnlyDictionary<string, CaftItemSnapshot> items,
        IReadOnlyDictionary<string, string> positionParameters,
        IReadOnlyDictionary<string, string> itemParameters,
        IReadOnlyDictionary<string, string> rememberedAnswers)
    {
        this.items = items;
        this.positionParameters = positionParameters;
        this.itemParameters = itemParameters;
        this.rememberedAnswers = rememberedAnswers;
    }

    /// <summary>
    /// Both numbers are written in the invariant culture so keys built elsewhere match. For
    /// example, 12, 3 and " LEN " give "12|3|LEN"; the name is trimmed but its case is kept.
    /// </summary>
    internal static string ParameterKey(int docEntry, int lineNumber, string parameter) =>
        $"{docEntry.ToString(System.Globalization.CultureInfo.InvariantCulture)}|{lineNumber.ToString(System.Globalization.CultureInfo.InvariantCulture)}|{parameter.Trim()}";

    internal static string ItemParameterKey(string itemCode, string parameter) =>
        $"{itemCode.Trim()}|{parameter.Trim()}";

    // Returns the value of an item-master column (item_x_val) from the injected item snapshot.
    public string ReadItemColumn(string itemCode, string column)
    {
        // The column is checked before the item lookup, so an unsupported column fails even for an
        // unknown item.
        if (!SupportedItemColumns.Contains(column))
        {
            throw new CaftEvaluationException(
                $"'{column}' is not one of the item-master columns the formula evaluator can read.");
        }
        CaftItemSnapshot item;
        // The item code is trimmed to match how the snapshot is keyed; an unknown or blank code
        // returns null rather than failing.
        if (string.IsNullOrWhiteSpace(itemCode) || !items.TryGetValue(itemCode.Trim(), out item))
        {
            return null;
        }
        // The default arm serves only "bheight1", because the set check above has already limited
        // which names reach here.
        return column.ToLowerInvariant() switch
        {
            "itemname" => item.ItemName,
            "invntryuom" => item.InventoryUoM,
            "u_me_verbr" => item.ProductionUoM,
            "u_wst_id" => item.RawMaterialCode,
            "u_znr" => item.DrawingNumber,
            "u_beas_ver" => item.VersionCode,
            "blength1" => Number(item.Length),
            "bwidth1" => Number(item.Width),
            _ => Number(item.Height),
        };
    }

    // Returns the evaluated-variable value customized on the position.
    public string ReadPositionParameter(int docEntry, int lineNumber, string parameter) =>
        positionParameters.TryGetValue(ParameterKey(docEntry, lineNumber, parameter), out string value) ? value : null;

    // Returns the parameter value stored for an item, or null when no item is given or none is stored.
    public string ReadItemParameter(string itemCode, string parameter)
    {
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            return null;
        }

        return itemParameters.TryGetValue(ItemParameterKey(itemCode, parameter), out string value) ? value : null;
    }

    // Returns the last confirmed value of a variable on the position.
    public string ReadRememberedAnswer(int docEntry, int lineNumber, string variableId) =>
        rememberedAnswers.TryGetValue(ParameterKey(docEntry, lineNumber, variableId), out string value) ? value : null;

    /// <summary>
    /// Invariant culture keeps the decimal point a dot whatever the server locale is.
    /// </summary>
    private static string Number(decimal? value) =>
        value is null ? null : value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);

    // The item-master columns item_x_val() can read, matched without regard to case. Validated up front so an
    // unsupported column is rejected as a formula error rather than attempting a lookup.
    private static readonly IReadOnlySet<string> SupportedItemColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "itemname",
        "invntryuom",
        "u_me_verbr",
        "u_wst_id",
        "u_znr",
        "u_beas_ver",
        "blength1",
        "bwidth1",
        "bheight1",
    };
}
