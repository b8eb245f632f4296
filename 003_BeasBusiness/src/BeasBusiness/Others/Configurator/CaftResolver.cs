using System.Globalization;

namespace BeasBusiness.Others.Configurator;

/// <summary>
/// Resolves a configurator assignment into a concrete value for one row of a planning document,
/// from the formulas, variables, origins and parameters of the configurator definition.
///
/// <para>
/// A line that carries an inline expression (source type <c>A</c>) is evaluated from the
/// variables it names; any other line resolves through its source. A variable with an origin
/// reads that origin; one that is left blank, or is marked always-ask, is answered from the
/// operator's remembered answers or asked for.
/// </para>
/// </summary>
internal sealed class CaftResolver
{
    /// <summary>
    /// Re-resolving the origin chain can only loop between variables that mention one another;
    /// this ceiling keeps such a request from running until it exhausts the stack.
    /// </summary>
    private const int MaxDepth = 20;

    private readonly CaftDefinitionSet definitions;
    private readonly ICaftDataSource data;
    private readonly CaftVariableStack stack;

    /// <summary>
    /// Whether a variable of an inline formula may also reuse an answer remembered under the
    /// key its own validity gives it.
    /// </summary>
    private readonly bool readsEarlierPositionAnswers;

    /// <summary>
    /// Called for every remembered-answer lookup, found or not. When set, a lookup that finds
    /// nothing counts towards <see cref="unansweredLookups"/> and resolves to its fallback
    /// instead of raising a question.
    /// </summary>
    private readonly Action<CaftAnswerLookup>? onAnswerLookup;

    /// <summary>
    /// Lookups that found no remembered answer, and expressions that could not be evaluated,
    /// while lookups are being reported.
    /// </summary>
    private int unansweredLookups;

    internal CaftResolver(CaftDefinitionSet definitions, ICaftDataSource data, CaftVariableStack stack, bool readsEarlierPositionAnswers = true, Action<CaftAnswerLookup>? onAnswerLookup = null)
    {
        this.definitions = definitions;
        this.data = data;
        this.stack = stack;
        this.readsEarlierPositionAnswers = readsEarlierPositionAnswers;
        this.onAnswerLookup = onAnswerLookup;
    }

    /// <summary>Resolves one configurator line for the row the context describes.</summary>
    internal CaftResolution Resolve(CaftAssignment assignment, CaftRowContext context)
    {
        var lookupsBefore = unansweredLookups;

        var resolution = assignment.SourceType == "A"
            ? EvaluateInline(assignment, context, 0)
            : ResolveSource(assignment.SourceType, assignment.SourceName, context, 0);

        if (!resolution.IsResolved)
            return resolution;

        // An unanswered lookup inside the expression leaves nothing to store, and the expression
        // is rerun once the lookups it raised are answered.
        if (unansweredLookups > lookupsBefore && !assignment.AlwaysAsk)
            return resolution;

        // A blank result, or any always-ask line, falls through and is asked for under the line's
        // source name, with the computed value as fallback.
        if (!string.IsNullOrWhiteSpace(resolution.Value) && !assignment.AlwaysAsk)
            return resolution;

        var askAs = new CaftVariableDefinition
        {
            Name = assignment.SourceName,
            Description = assignment.Label,
            ColumnType = assignment.ColumnType,
            Decimals = assignment.ColumnLength,
            Choices = assignment.Choices,
            Unit = assignment.Unit,
            AlwaysAsk = true,
            Validity = string.Empty,
        };
        return AnswerFromMemory(askAs, context, default, resolution.Value);
    }

    /// <summary>
    /// Resolves a configurator column or a calling program's reference by its source type.
    /// </summary>
    private CaftResolution ResolveSource(string sourceType, string sourceName, CaftRowContext context, int depth)
    {
        if (depth > MaxDepth)
        {
            // Both depth checks share MaxDepth, and each origin hop adds two levels (variable then
            // source), so about ten hops are allowed.
            return CaftResolution.Unsupported("ORIGIN_TOO_DEEP", $"The origin chain for '{sourceName}' is more than {MaxDepth} levels deep, which the desktop also refuses.", ("source", sourceName), ("levels", MaxDepth.ToString(CultureInfo.InvariantCulture)));
        }

        if (UnsupportedSourceTypes.Contains(sourceType))
            return DescribeUnsupported(sourceType, sourceName);

        return sourceType switch
        {
            "F" => ResolveFormula(sourceName, context, depth),
            "P" => CaftResolution.Resolved(ResolveParameter(sourceName, context)),
            "H" => ResolveOrigin(sourceName, context),
            "I" => CaftResolution.Resolved(data.ReadItemColumn(context.ItemCode, sourceName)),
            "V" => ResolveNamedVariable(sourceName, context, depth),
            _ => CaftResolution.Resolved(ResolveParameter(sourceName, context)),
        };
    }

    /// <summary>Whether a column type is numeric: anything but C and L.</summary>
    internal static bool IsNumericColumnType(string columnType)
        => !string.Equals(columnType, "C", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(columnType, "L", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Source types this implementation does not resolve; they are reported rather than
    /// answered.
    /// </summary>
    private static readonly IReadOnlySet<string> UnsupportedSourceTypes =
        new HashSet<string>(["T", "J", "C", "O", "R"], StringComparer.OrdinalIgnoreCase);

    private static CaftResolution DescribeUnsupported(string sourceType, string sourceName) => sourceType.ToUpperInvariant() switch
    {
        "T" => CaftResolution.Unsupported("LOOKUP_TABLE", $"'{sourceName}' is a configurator lookup table (type T), whose dimension matching is not implemented here.", ("source", sourceName)),
        "J" => CaftResolution.Unsupported("JBSCRIPT_SOURCE", $"'{sourceName}' is a JBScript source (type J), which is not implemented here.", ("source", sourceName)),
        "C" => CaftResolution.Unsupported("SCRIPT_SOURCE", $"'{sourceName}' is a BEAS script source (type C), which is not implemented here.", ("source", sourceName)),
        "O" => CaftResolution.Unsupported("SALES_ORDER_HEADER", $"'{sourceName}' reads the sales order header (type O), which the desktop itself no longer maintains.", ("source", sourceName)),
        _ => CaftResolution.Unsupported("SALES_ORDER_LINE", $"'{sourceName}' reads a sales order line (type R), which the desktop itself no longer maintains.", ("source", sourceName)),
    };

    /// <summary>Evaluates a named formula over its variables; a numeric result is rounded to the formula's decimals.</summary>
    private CaftResolution ResolveFormula(string formulaName, CaftRowContext context, int depth)
    {
        var formula = definitions.FindFormula(formulaName);
        if (formula is null)
        {
            return CaftResolution.Unsupported("FORMULA_NOT_DEFINED", $"Formula '{formulaName}' is not defined.", ("formula", formulaName));
        }

        var inputs = new Dictionary<string, CaftValue>(StringComparer.OrdinalIgnoreCase);
        foreach (var variable in definitions.FormulaVariablesOf(formula.Name))
        {
            var value = ResolveVariable(variable, context, formula.Name, depth + 1);
            if (!value.IsResolved)
                return value;

            // Names are trimmed so padded variable names still match the identifiers in the
            // expression; a later variable with the same trimmed name overwrites an earlier one.
            inputs[variable.Name.Trim()] = ToValue(value.Value, variable.IsNumeric);
        }

        return EvaluateExpression(formula.Expression, inputs, formula.IsNumeric, formula.Decimals);
    }

    /// <summary>Evaluates an inline expression against the variables it names.</summary>
    private CaftResolution EvaluateInline(CaftAssignment assignment, CaftRowContext context, int depth)
    {
        var expression = assignment.InlineExpression ?? string.Empty;
        if (string.IsNullOrWhiteSpace(expression))
        {
            return CaftResolution.Unsupported("NO_EXPRESSION", $"The assignment to '{assignment.Field}' carries no expression.", ("field", assignment.Field));
        }

        var inputs = new Dictionary<string, CaftValue>(StringComparer.OrdinalIgnoreCase);
        foreach (var name in ReferencedNames(expression))
        {
            // A name with no definition is still resolved, with no origin and empty validity, so
            // it is answered from memory or asked.
            var variable = definitions.FindVariable(name) ?? new CaftVariableDefinition { Name = name, Validity = string.Empty };
            var inline = variable with { InInlineFormula = true };
            var value = ResolveVariable(inline, context, formulaName: null, depth + 1);
            if (!value.IsResolved)
                return value;

            inputs[name] = ToValue(value.Value, inline.IsNumeric);
        }

        return EvaluateExpression(expression, inputs, IsNumericColumnType(assignment.ColumnType), assignment.ColumnLength);
    }

    /// <summary>A calling program's reference to a named variable.</summary>
    private CaftResolution ResolveNamedVariable(string name, CaftRowContext context, int depth)
    {
        var variable = definitions.FindVariable(name);
        if (variable is not null)
            return ResolveVariable(variable, context, formulaName: null, depth + 1);

        return CaftResolution.Unsupported("VARIABLE_NOT_DEFINED", $"Configurator variable '{name}' is not defined.", ("variable", name));
    }

    /// <summary>
    /// The value a variable contributes to an expression or a column: what is already on the
    /// stack, else the variable's origin, else the operator's remembered — or newly given —
    /// answer.
    /// </summary>
    private CaftResolution ResolveVariable(CaftVariableDefinition variable, CaftRowContext context, string? formulaName, int depth)
    {
        if (depth > MaxDepth)
        {
            return CaftResolution.Unsupported("VARIABLE_TOO_DEEP", $"Resolving '{variable.Name}' recursed more than {MaxDepth} levels.", ("variable", variable.Name.Trim()), ("levels", MaxDepth.ToString(CultureInfo.InvariantCulture)));
        }

        // The stack is read under the origin name but written below under the variable's own name,
        // so a value another variable stored under this origin's name short-circuits the origin.
        if (stack.TryGet(variable.EffectiveOriginName, out var onStack))
            return CaftResolution.Resolved(onStack);

        string? origined = null;
        var lookupsBefore = unansweredLookups;
        if (!variable.HasNoOrigin)
        {
            var originResolution = ResolveSource(variable.OriginType.Trim(), variable.EffectiveOriginName, context, depth + 1);
            if (!originResolution.IsResolved)
                return originResolution;

            origined = originResolution.Value;
        }

        // An origin that raised a lookup of its own is not asked again over its partial answer.
        var originLookupRaised = unansweredLookups > lookupsBefore;

        // A blank origin is asked for unless its own lookup went unanswered; always-ask overrides
        // that and asks even over a filled origin, passing the origin as fallback.
        var mustAsk = (string.IsNullOrWhiteSpace(origined) && !originLookupRaised) || variable.AlwaysAsk;
        if (mustAsk)
        {
            var answered = AnswerFromMemory(variable, context, formulaName, origined);
            if (!answered.IsResolved)
                return answered;

            origined = answered.Value;
        }

        // Stores an empty string rather than null, so a later read of this name on the stack finds
        // a value and does not resolve the origin again.
        stack.Set(variable.Name, origined ?? string.Empty, variable.Validity);
        return CaftResolution.Resolved(origined);
    }

    /// <summary>
    /// Takes the remembered answer for a variable under the key and line <see cref="MemoryKey"/>
    /// gives it. Failing that, a reported lookup counts as unanswered and resolves to the
    /// fallback; otherwise the question is raised for the operator to answer.
    /// </summary>
    private CaftResolution AnswerFromMemory(CaftVariableDefinition variable, CaftRowContext context, string? formulaName, string? fallback)
    {
        // A nameless variable has no key to file an answer under, so the fallback is returned
        // without reading memory or counting a lookup.
        if (string.IsNullOrWhiteSpace(variable.Name))
            return CaftResolution.Resolved(fallback);

        var (key, scope) = MemoryKey(variable, context);
        var remembered = data.ReadRememberedAnswer(context.DocEntry, scope, key);
        if (!string.IsNullOrWhiteSpace(remembered))
        {
            ReportLookup(variable, key, scope, formulaName, context);
            return CaftResolution.Resolved(remembered.Trim());
        }

        // A variable of an inline formula may also be answered under its own validity's key.
        if (variable.InInlineFormula && readsEarlierPositionAnswers)
        {
            // Clearing InInlineFormula lets validity pick the key, so an answer filed per line or
            // per field and position is also found; for example validity local on line 3 reads key
            // "name" on line 3 instead of line 0.
            var (earlierKey, earlierScope) = MemoryKey(variable with { InInlineFormula = false }, context);
            var earlier = data.ReadRememberedAnswer(context.DocEntry, earlierScope, earlierKey);
            if (!string.IsNullOrWhiteSpace(earlier))
            {
                ReportLookup(variable, earlierKey, earlierScope, formulaName, context);
                return CaftResolution.Resolved(earlier.Trim());
            }
        }

        // Reported with the primary key even though nothing was found, so the callback sees every
        // lookup, found or not.
        ReportLookup(variable, key, scope, formulaName, context);

        if (onAnswerLookup is not null)
        {
            // While lookups are reported no question is raised; the count tells Resolve and
            // ResolveVariable that the result is partial.
            unansweredLookups++;
            return CaftResolution.Resolved(fallback);
        }

        // The question carries the filing key as the name, so an inlocal variable is asked as
        // "field:position:name" and its answer lands under that key.
        return CaftResolution.NeedsAnswer(variable with { Name = key }, scope, formulaName);
    }

    private void ReportLookup(CaftVariableDefinition variable, string key, int scopeLineNumber, string? formulaName, CaftRowContext context)
        => onAnswerLookup?.Invoke(new CaftAnswerLookup(variable with { Name = key }, scopeLineNumber, formulaName, context));

    /// <summary>
    /// The key a variable's remembered answer is filed under, and the line number that does the
    /// filing: a variable of an inline formula by its name on line 0; otherwise validity decides —
    /// inlocal per field, position and line, local (or none) per line, and anything else on line 0.
    /// </summary>
    internal static (string Key, int ScopeLineNumber) MemoryKey(CaftVariableDefinition variable, CaftRowContext context)
    {
        var validity = (variable.Validity ?? string.Empty).Trim();
        var name = variable.Name.Trim();
        if (variable.InInlineFormula)
            return (name, 0);

        if (string.Equals(validity, "inlocal", StringComparison.OrdinalIgnoreCase))
            return ($"{context.Field}:{context.PositionId}:{name}", context.LineNumber);
        if (validity.Length == 0 || string.Equals(validity, "local", StringComparison.OrdinalIgnoreCase))
            return (name, context.LineNumber);
        return (name, 0);
    }

    // ------------------------------------------------------------------ parameters and origins

    /// <summary>
    /// A parameter: the variant's own value when the variant is a positive number, else the
    /// value on the row's line, else the item's.
    /// </summary>
    private string? ResolveParameter(string parameter, CaftRowContext context)
    {
        // Variant ids that are not numbers, zero or negative skip the variant and go straight to
        // the row's line.
        if (int.TryParse((context.Variant ?? string.Empty).Trim(), out var variantId) && variantId > 0)
        {
            var fromVariant = definitions.FindVariantParameter(variantId, parameter);
            if (!string.IsNullOrWhiteSpace(fromVariant))
                return fromVariant.Trim();
        }

        var positionValue = data.ReadPositionParameter(context.DocEntry, context.LineNumber, parameter);
        if (!string.IsNullOrWhiteSpace(positionValue))
            return positionValue.Trim();

        // Null when the item has no value either; ResolveVariable then treats it as blank and
        // asks.
        return data.ReadItemParameter(context.ItemCode, parameter)?.Trim();
    }

    /// <summary>
    /// A variable's origin: a BEAS variable filled by a calling program, an item-master script
    /// read, or otherwise the origin's own name.
    /// </summary>
    private CaftResolution ResolveOrigin(string originName, CaftRowContext context)
    {
        var origin = definitions.FindOrigin(originName);
        if (origin is null)
        {
            return CaftResolution.Unsupported("ORIGIN_NOT_DEFINED", $"Origin '{originName}' is not defined.", ("origin", originName));
        }

        var kind = (origin.Kind ?? string.Empty).Trim().ToUpperInvariant();
        if (kind == "S")
        {
            var target = (origin.Value ?? string.Empty).Trim();
            // A BEAS variable the calling program did not set resolves to an empty string, which
            // counts as blank and leads to asking.
            return CaftResolution.Resolved(context.BeasVariables.TryGetValue(target, out var value) ? value : string.Empty);
        }

        if (kind is "C" or "J")
            return ResolveOriginScript(origin, context);

        // Any other kind resolves to the origin's own name as a literal value.
        return CaftResolution.Resolved(originName);
    }

    /// <summary>
    /// A script origin, read only where it is an item-master read; anything else is not
    /// interpreted and is reported rather than answered.
    /// </summary>
    private CaftResolution ResolveOriginScript(CaftOriginDefinition origin, CaftRowContext context)
    {
        var script = (origin.Script ?? string.Empty).Trim();
        var parts = script.Split('.');
        // Only a two-part "code.column" script is read; one with more dots, or an empty side, is
        // reported.
        if (parts.Length != 2 || parts[0].Length == 0 || parts[1].Length == 0)
        {
            return CaftResolution.Unsupported("ORIGIN_SCRIPT_UNSUPPORTED", $"Origin '{origin.Name.Trim()}' runs the script '{script}', which the formula evaluator does not interpret.", ("origin", origin.Name.Trim()), ("script", script));
        }

        var codeName = parts[0].Trim();
        if (!string.Equals(codeName, "itemcode", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(codeName, "art1_id", StringComparison.OrdinalIgnoreCase))
        {
            return CaftResolution.Unsupported("ORIGIN_NOT_ITEM_MASTER", $"Origin '{origin.Name.Trim()}' reads '{script}'; only item-master reads such as 'itemcode.<column>' are supported.", ("origin", origin.Name.Trim()), ("script", script));
        }

        // Reads the column named after the dot for the row's item.
        return CaftResolution.Resolved(data.ReadItemColumn(context.ItemCode, parts[1].Trim()));
    }

    // ------------------------------------------------------------------- the expression itself

    /// <summary>
    /// Evaluates an expression; while lookups are reported, an expression that cannot be
    /// evaluated counts as an unanswered lookup and resolves to nothing.
    /// </summary>
    private CaftResolution EvaluateExpression(string? expression, Dictionary<string, CaftValue> inputs, bool numeric, int decimals)
    {
        if (onAnswerLookup is null)
            return EvaluateExpressionStrictly(expression, inputs, numeric, decimals);

        try
        {
            return EvaluateExpressionStrictly(expression, inputs, numeric, decimals);
        }
        catch (CaftEvaluationException)
        {
            unansweredLookups++;
            return CaftResolution.Resolved(null);
        }
    }

    private static CaftResolution EvaluateExpressionStrictly(string? expression, Dictionary<string, CaftValue> inputs, bool numeric, int decimals)
    {
        var value = CaftExpression.Evaluate(expression, inputs);
        if (!numeric)
            return CaftResolution.Resolved(value.AsText());

        // Decimals are clamped to 0..6, so a length of 10 rounds to 6 places; midpoints round away
        // from zero, so 2.345 at 2 decimals gives 2.35.
        return CaftResolution.Resolved(Math.Round(value.AsNumber(), Math.Clamp(decimals, 0, 6), MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture));
    }

    private static CaftValue ToValue(string? raw, bool numeric)
    {
        if (!numeric)
            return CaftValue.FromText(raw);

        // An unparseable or blank numeric input counts as zero rather than failing the expression.
        return CaftValue.FromNumber(CaftValue.TryParseNumber(raw, out var number) ? number : decimal.Zero);
    }

    /// <summary>
    /// The identifiers an expression reads, in order of first appearance, for resolving each
    /// one as its own variable.
    /// </summary>
    internal static IReadOnlyList<string> ReferencedNames(string expression)
    {
        var names = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var current = new System.Text.StringBuilder();
        char quote = '\0';

        // The trailing space flushes a name that ends the expression; without it a last identifier
        // such as "a+b" would never be added.
        foreach (var character in expression + " ")
        {
            if (quote != '\0')
            {
                if (character == quote)
                    quote = '\0';
                continue;
            }

            if (character is '\'' or '"')
            {
                quote = character;
                // Anything collected before an opening quote is dropped, so a quoted literal never
                // contributes a name; an unclosed quote swallows the rest of the expression.
                current.Clear();
                continue;
            }

            if (char.IsLetterOrDigit(character) || character == '_')
            {
                current.Append(character);
                continue;
            }

            var name = current.ToString();
            current.Clear();
            // Numbers, keywords and function names are not variables.
            var isKeyword = Keywords.Contains(name);
            // A token starting with a digit is taken as a number, so "2x" is skipped rather than
            // resolved as a variable; seen keeps each name once, compared without case.
            if (name.Length > 0 && !char.IsDigit(name[0]) && !isKeyword && !CaftExpression.Functions.Contains(name) && seen.Add(name))
                names.Add(name);
        }

        return names;
    }

    /// <summary>Tokens that look like names but are operators of the expression language.</summary>
    private static readonly IReadOnlySet<string> Keywords = new HashSet<string>(["and", "or", "not"], StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// The row a configurator evaluation is computing values for: the planning row itself and the
/// e_* variables a calling BEAS program gave the configurator.
/// </summary>
internal record CaftRowContext
{
    public required int DocEntry { get; init; }
    public required int LineNumber { get; init; }

    /// <summary>The configurator row's position, kept distinct from LineNumber.</summary>
    public required int PositionId { get; init; }

    public string? ItemCode { get; init; }
    public string? Variant { get; init; }
    public required string Field { get; init; }

    /// <summary>The BEAS variables as the calling program presents them: e_&lt;column&gt; for
    /// every planning row column, and e_belnr_id, e_belpos_id, e_pos_id, e_aktiv, e_menge and
    /// e_itemcode.</summary>
    public required Dictionary<string, string> BeasVariables { get; init; }

    /// <summary>
    /// Builds a context from a planning row: every mapped column as e_&lt;column&gt; in the
    /// invariant culture, then the row's document, line, position, active flag, quantity and
    /// item code.
    /// </summary>
    public static CaftRowContext ForRow(object row, int docEntry, int lineNumber, int positionId, string? itemCode, string? variant, decimal quantity)
    {
        var beasVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var column in CaftColumnMap.For(row.GetType()))
        {
            var value = column.Value.GetValue(row);
            // Keys are lowered so every column appears as e_<column> in lower case; the dictionary
            // ignores case anyway.
            beasVariables["e_" + column.Key.ToLowerInvariant()] = value switch
            {
                null => string.Empty,
                decimal number => number.ToString(CultureInfo.InvariantCulture),
                IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString() ?? string.Empty,
            };
        }

        // The row being computed.
        beasVariables["e_belnr_id"] = docEntry.ToString(CultureInfo.InvariantCulture);
        beasVariables["e_belpos_id"] = lineNumber.ToString(CultureInfo.InvariantCulture);
        beasVariables["e_pos_id"] = positionId.ToString(CultureInfo.InvariantCulture);
        beasVariables["e_aktiv"] = "J";
        beasVariables["e_menge"] = quantity.ToString(CultureInfo.InvariantCulture);
        // A blank item code leaves any e_itemcode from a mapped column in place.
        if (!string.IsNullOrWhiteSpace(itemCode))
            beasVariables["e_itemcode"] = itemCode.Trim();

        // Field is left empty; a caller resolving inlocal variables sets it, as it is part of
        // their key.
        return new CaftRowContext { DocEntry = docEntry, LineNumber = lineNumber, PositionId = positionId, ItemCode = itemCode, Variant = variant, Field = string.Empty, BeasVariables = beasVariables };
    }
}
