using System.Globalization;
using System.Text;

namespace BeasBusiness.Others.Configurator;

/// <summary>
/// Resolves what a configurator assignment writes, minus the parts the web tier cannot follow.
/// </summary>
/// <remarks>
/// <para>F evaluates a formula after resolving its variables in the order the definitions list
/// them. P reads the variant parameter first, then the positioned line's parameter, then the
/// article's. H reads an origin, I reads an item master column and V resolves a named variable.
/// A type not recognised here is treated like P. The types T, J, C, O and R are reported as
/// unsupported.</para>
///
/// <para>A value that comes back empty, or belongs to an always-ask variable, is first looked up
/// among the answers already recorded for the document under the key <see cref="MemoryKey"/>
/// builds; when none exists, the operator is asked.</para>
/// </remarks>
internal sealed class CaftResolver
{
    // Guards against cyclic definitions.
    private const int MaxDepth = 20;

    // Source types whose evaluation is not implemented here.
    private static readonly IReadOnlySet<string> UnsupportedSourceTypes =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "T", "J", "C", "O", "R" };

    // The words of the expression grammar that are not variable references.
    private static readonly IReadOnlySet<string> Keywords =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "and", "or", "not" };

    private readonly CaftDefinitionSet definitions;
    private readonly ICaftDataSource data;
    private readonly CaftVariableStack stack;

    internal CaftResolver(CaftDefinitionSet definitions, ICaftDataSource data, CaftVariableStack stack)
    {
        this.definitions = definitions;
        this.data = data;
        this.stack = stack;
    }

    /// <summary>Resolves the value one assignment writes into the document.</summary>
    internal CaftResolution Resolve(CaftAssignment assignment, CaftRowContext context)
    {
        // Type A carries its expression on the assignment itself rather than naming a source, so
        // SourceName is only dereferenced for the other types.
        var source = assignment.SourceType == "A"
            ? EvaluateInline(assignment, context, 0)
            : ResolveSource(assignment.SourceType, assignment.SourceName!, context, 0);

        if (!source.IsResolved)
        {
            // "Don't know" is not a value the assignment writes.
            return source;
        }

        // A non-blank value is written directly unless the assignment insists on asking; blank
        // values and always-ask assignments fall through to the remembered answer or a prompt.
        if (!string.IsNullOrWhiteSpace(source.Value) && !assignment.AlwaysAsk)
        {
            return source;
        }

        // If the reference was already answered, the answer is reused without asking again;
        // otherwise the operator is prompted.
        var variable = new CaftVariableDefinition
        {
            Name = assignment.SourceName!,
            Description = assignment.Label,
            ColumnType = assignment.ColumnType,
            Decimals = assignment.ColumnLength,
            Choices = assignment.Choices,
            Unit = assignment.Unit,
            AlwaysAsk = true,
            Validity = string.Empty,
        };

        // The resolved value is passed as the fallback, but it is only returned when the variable
        // name is blank; otherwise a missing remembered answer always becomes a question.
        return AnswerFromMemory(variable, context, formula: null, source.Value);
    }

    private CaftResolution ResolveSource(string sourceType, string sourceName, CaftRowContext context, int depth)
    {
        // Depth grows by two per variable hop (ResolveVariable adds one, then ResolveSource
        // another), so the limit is reached after about ten nested references.
        if (depth > MaxDepth)
        {
            return CaftResolution.Unsupported(
                $"The origin chain for '{sourceName}' is more than {MaxDepth} levels deep, which the desktop also refuses.");
        }

        // Checked before the switch because the switch's default would otherwise treat these types
        // as parameter reads.
        if (UnsupportedSourceTypes.Contains(sourceType))
        {
            return CaftResolution.Unsupported(DescribeUnsupported(sourceType, sourceName));
        }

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

    /// <summary>Whether an assignment's target expects a number.</summary>
    internal static bool IsNumericColumnType(string? columnType) =>
        !string.Equals(columnType, "C", StringComparison.OrdinalIgnoreCase) &&
        !string.Equals(columnType, "L", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Any type other than T, J, C or O lands on the R message, so this must only be called with
    /// members of UnsupportedSourceTypes.
    /// </summary>
    private static string DescribeUnsupported(string sourceType, string sourceName) =>
        sourceType.ToUpperInvariant() switch
        {
            "T" => "'" + sourceName + "' is a configurator lookup table (type T), whose dimension matching is not implemented here.",
            "J" => "'" + sourceName + "' is a JBScript source (type J), which is not implemented here.",
            "C" => "'" + sourceName + "' is a BEAS script source (type C), which is not implemented here.",
            "O" => "'" + sourceName + "' reads the sales order header (type O), which the desktop itself no longer maintains.",
            _ => "'" + sourceName + "' reads a sales order line (type R), which the desktop itself no longer maintains.",
        };

    private CaftResolution ResolveFormula(string formulaName, CaftRowContext context, int depth)
    {
        var formula = definitions.FindFormula(formulaName);
        if (formula is null)
        {
            return CaftResolution.Unsupported($"Formula '{formulaName}' is not defined.");
        }

        var inputs = new Dictionary<string, CaftValue>(StringComparer.OrdinalIgnoreCase);
        // Variables resolve in the order the definitions list them, and the first one that needs
        // input or is unsupported stops the whole formula.
        foreach (var variable in definitions.FormulaVariablesOf(formula.Name))
        {
            var resolved = ResolveVariable(variable, context, formulaName: formula.Name, depth + 1);
            if (!resolved.IsResolved)
            {
                return resolved;
            }

            // Unparseable numeric input becomes 0 rather than an error, so a typo in an answer
            // silently yields 0 in the formula.
            inputs[variable.Name.Trim()] = ToValue(resolved.Value, variable.IsNumeric);
        }

        return EvaluateExpression(formula.Expression, inputs, formula.IsNumeric, formula.Decimals);
    }

    private CaftResolution EvaluateInline(CaftAssignment assignment, CaftRowContext context, int depth)
    {
        var expression = assignment.InlineExpression ?? string.Empty;
        if (string.IsNullOrWhiteSpace(expression))
        {
            return CaftResolution.Unsupported($"The assignment to '{assignment.Field}' carries no expression.");
        }

        var inputs = new Dictionary<string, CaftValue>(StringComparer.OrdinalIgnoreCase);
        // Names are collected once each, case-insensitively, so an expression referring to the
        // same variable twice asks for it only once.
        foreach (var name in ReferencedNames(expression))
        {
            var variable = definitions.FindVariable(name) ?? new CaftVariableDefinition
            {
                Name = name,
                Validity = string.Empty,
            };

            // A reference nobody defined is resolved as a variable of that name.
            var resolved = ResolveVariable(variable, context, formulaName: null, depth + 1);
            if (!resolved.IsResolved)
            {
                return resolved;
            }

            // Keyed by the name as written in the expression; the dictionary ignores case, so the
            // evaluator's lookup does too.
            inputs[name] = ToValue(resolved.Value, variable.IsNumeric);
        }

        return EvaluateExpression(expression, inputs, IsNumericColumnType(assignment.ColumnType), assignment.ColumnLength);
    }

    private CaftResolution ResolveNamedVariable(string name, CaftRowContext context, int depth)
    {
        var variable = definitions.FindVariable(name);
        if (variable is not null)
        {
            return ResolveVariable(variable, context, formulaName: null, depth + 1);
        }

        return CaftResolution.Unsupported($"Configurator variable '{name}' is not defined.");
    }

    private CaftResolution ResolveVariable(CaftVariableDefinition variable, CaftRowContext context,
        string? formulaName, int depth)
    {
        if (depth > MaxDepth)
        {
            return CaftResolution.Unsupported($"Resolving '{variable.Name}' recursed more than {MaxDepth} levels.");
        }

        // A value already held on the stack is reused.
        if (stack.TryGet(variable.EffectiveOriginName, out var cached))
        {
            return CaftResolution.Resolved(cached);
        }

        string? value = null;
        // A variable without an origin starts with no value and is therefore always answered from
        // memory or asked.
        if (!variable.HasNoOrigin)
        {
            var source = ResolveSource(variable.OriginType.Trim(), variable.EffectiveOriginName, context, depth + 1);
            if (!source.IsResolved)
            {
                return source;
            }

            value = source.Value;
        }

        // The resolved value is not used as a default here: any blank or always-ask variable
        // reaches the remembered answer or a question.
        if (string.IsNullOrWhiteSpace(value) || variable.AlwaysAsk)
        {
            // An answer already recorded wins over prompting again.
            var answered = AnswerFromMemory(variable, context, formulaName, value);
            if (!answered.IsResolved)
            {
                return answered;
            }

            value = answered.Value;
        }

        // A null value is stored as an empty string so later lookups find the variable already
        // settled.
        stack.Set(variable.Name, value ?? string.Empty, variable.Validity);
        return CaftResolution.Resolved(value);
    }

    private CaftResolution AnswerFromMemory(CaftVariableDefinition variable, CaftRowContext context,
        string? formula, string? fallback)
    {
        if (string.IsNullOrWhiteSpace(variable.Name))
        {
            return CaftResolution.Resolved(fallback);
        }

        var (scope, scopeLineNumber) = MemoryKey(variable, context);
        var remembered = data.ReadRememberedAnswer(context.DocEntry, scopeLineNumber, scope);

        if (!string.IsNullOrWhiteSpace(remembered))
        {
            return CaftResolution.Resolved(remembered.Trim());
        }

        // The pending question is renamed to the memory key, e.g. an inlocal "W" on field "Qty",
        // position 3 becomes "Qty:3:W".
        return CaftResolution.NeedsAnswer(variable with { Name = scope }, scopeLineNumber, formula);
    }

    /// <summary>
    /// The variable portion of the remembered-answer key, and the line it is filed under.
    /// </summary>
    /// <remarks>
    /// An <c>inlocal</c> variable is keyed by field, position and name on the current line; a
    /// <c>local</c> variable, or one with no validity, by name on the current line; any other by
    /// name on line 0.
    /// </remarks>
    internal static (string Scope, int ScopeLineNumber) MemoryKey(CaftVariableDefinition variable,
        CaftRowContext context)
    {
        var validity = (variable.Validity ?? string.Empty).Trim();
        var name = variable.Name.Trim();

        if (string.Equals(validity, "inlocal", StringComparison.OrdinalIgnoreCase))
        {
            // Field and position are part of the key so the same variable can hold a different
            // answer for each positioned field on the line.
            return ($"{context.Field}:{context.PositionId}:{name}", context.LineNumber);
        }

        if (validity.Length == 0 || string.Equals(validity, "local", StringComparison.OrdinalIgnoreCase))
        {
            return (name, context.LineNumber);
        }

        // Line 0 makes the answer shared by every line of the document.
        return (name, 0);
    }

    private string? ResolveParameter(string parameter, CaftRowContext context)
    {
        // Variant parameters take precedence over positioned-line ones when both exist.
        if (int.TryParse((context.Variant ?? string.Empty).Trim(), out var variantId) && variantId > 0)
        {
            var variantValue = definitions.FindVariantParameter(variantId, parameter);
            if (!string.IsNullOrWhiteSpace(variantValue))
            {
                return variantValue.Trim();
            }
        }

        var positionValue = data.ReadPositionParameter(context.DocEntry, context.LineNumber, parameter);
        if (!string.IsNullOrWhiteSpace(positionValue))
        {
            return positionValue.Trim();
        }

        // Unlike the two lookups above, an empty item parameter is returned as is, and the caller
        // then treats it as blank.
        return data.ReadItemParameter(context.ItemCode, parameter)?.Trim();
    }

    private CaftResolution ResolveOrigin(string originName, CaftRowContext context)
    {
        var origin = definitions.FindOrigin(originName);
        if (origin is null)
        {
            return CaftResolution.Unsupported($"Origin '{originName}' is not defined.");
        }

        var kind = (origin.Kind ?? string.Empty).Trim().ToUpperInvariant();

        if (kind == "S")
        {
            // Kind S names in Value the BEAS variable whose value it carries.
            var target = (origin.Value ?? string.Empty).Trim();
            return CaftResolution.Resolved(
                context.BeasVariables.TryGetValue(target, out var beasValue) ? beasValue : string.Empty);
        }

        if (kind == "C" || kind == "J")
        {
            // Script origins of either kind are read the same way.
            return ResolveOriginScript(origin, context);
        }

        // Any other origin kind resolves to the origin's own name, not its Value.
        return CaftResolution.Resolved(originName);
    }

    /// <summary>
    /// Reads what an origin's script names, where the script is a plain item-master lookup.
    /// </summary>
    /// <remarks>
    /// Only scripts of the form <c>itemcode.&lt;column&gt;</c> or <c>art1_id.&lt;column&gt;</c>
    /// are read; anything else is reported as unresolved rather than evaluated on a guess.
    /// </remarks>
    private CaftResolution ResolveOriginScript(CaftOriginDefinition origin, CaftRowContext context)
    {
        var script = (origin.Script ?? string.Empty).Trim();
        var parts = script.Split('.');
        // Requires exactly one dot, so "itemcode.a.b" or a bare column is refused.
        if (parts.Length != 2 || parts[0].Length == 0 || parts[1].Length == 0)
        {
            return CaftResolution.Unsupported(
                $"Origin '{origin.Name.Trim()}' runs the script '{script}', which the formula evaluator does not interpret.");
        }

        var prefix = parts[0].Trim();
        var isItemRead = string.Equals(prefix, "itemcode", StringComparison.OrdinalIgnoreCase)
                         || string.Equals(prefix, "art1_id", StringComparison.OrdinalIgnoreCase);

        if (!isItemRead)
        {
            return CaftResolution.Unsupported(
                $"Origin '{origin.Name.Trim()}' reads '{script}'; only item-master reads such as 'itemcode.<column>' are supported.");
        }

        // Both prefixes read the current row's item; the prefix only decides whether the script is
        // accepted.
        return CaftResolution.Resolved(data.ReadItemColumn(context.ItemCode, parts[1].Trim()));
    }

    // -- Evaluation helpers ---------------------------------------------------

    private static CaftResolution EvaluateExpression(string expression,
        Dictionary<string, CaftValue> inputs, bool numeric, int decimals)
    {
        var evaluated = CaftExpression.Evaluate(expression, inputs);
        if (!numeric)
        {
            return CaftResolution.Resolved(evaluated.AsText());
        }

        // Decimals are clamped to 0..6, so e.g. 2.345 with 2 decimals gives 2.35, and a negative
        // length rounds to whole numbers.
        var rounded = Math.Round(evaluated.AsNumber(), Math.Clamp(decimals, 0, 6), MidpointRounding.AwayFromZero);
        return CaftResolution.Resolved(rounded.ToString(CultureInfo.InvariantCulture));
    }

    private static CaftValue ToValue(string? raw, bool numeric)
    {
        if (!numeric)
        {
            return CaftValue.FromText(raw);
        }

        return CaftValue.FromNumber(CaftValue.TryParseNumber(raw, out var number) ? number : 0m);
    }

    /// <summary>
    /// The identifiers an expression reads, excluding numbers, string literals, keywords and
    /// function names.
    /// </summary>
    internal static IReadOnlyList<string> ReferencedNames(string expression)
    {
        var names = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var token = new StringBuilder();
        char stringQuote = '\0';

        // The trailing space flushes a token that ends the expression.
        var source = expression + ' ';
        for (var i = 0; i < source.Length; i++)
        {
            var character = source[i];

            if (stringQuote != '\0')
            {
                if (character == stringQuote)
                {
                    stringQuote = '\0';
                }

                continue;
            }

            if (character == '\'' || character == '"')
            {
                // Clearing the token drops any letters touching an opening quote, so they are
                // never taken as a name.
                stringQuote = character;
                token.Clear();
                continue;
            }

            if (char.IsLetterOrDigit(character) || character == '_')
            {
                token.Append(character);
                continue;
            }

            if (token.Length > 0)
            {
                var word = token.ToString();
                token.Clear();
                // A token that starts with a digit is a number, not a name.
                var isKeyword = Keywords.Contains(word);

                // Keywords and function names are matched case-insensitively, so a variable named
                // like either can never be referenced.
                if (!char.IsDigit(word[0]) && !isKeyword && !CaftExpression.Functions.Contains(word)
                    && seen.Add(word))
                {
                    names.Add(word);
                }
            }
        }

        return names;
    }
}
