/*
 * Holds formula, variable, origin and variant-parameter definitions in dictionaries that compare
 * names case-insensitively, built once in the constructor and afterwards only read. Every key is
 * trimmed on the way in and every lookup trims its argument the same way, so " F1 " and "f1" reach
 * one entry. A miss returns null, or an empty list from FormulaVariablesOf, so callers test for
 * absence rather than catching.
 */
namespace BeasBusiness.Others.Configurator;

// An already-read snapshot of A130/A140/A150/A160, with the lookups the evaluation reaches for. No SAP-side
// tables are read here and no HTTP is made -- the values are injected rather than read by the engine, and the
// evaluator stays database-free and can be unit tested on fixtures.
internal sealed class CaftDefinitionSet
{
    private readonly Dictionary<string, CaftFormulaDefinition> formulas;
    private readonly Dictionary<string, List<CaftVariableDefinition>> formulaVariables;
    private readonly Dictionary<string, CaftVariableDefinition> variables;
    private readonly Dictionary<string, CaftOriginDefinition> origins;
    private readonly Dictionary<string, string> variantParameters;

    internal CaftDefinitionSet(
        IEnumerable<CaftFormulaDefinition> formulas,
        IEnumerable<(string Formula, CaftVariableDefinition Variable)> formulaVariables,
        IEnumerable<CaftVariableDefinition> variables,
        IEnumerable<CaftOriginDefinition> origins,
        IEnumerable<(int Variant, string Parameter, string Value)> variantParameters)
    {
        this.formulas = new(StringComparer.OrdinalIgnoreCase);
        foreach (CaftFormulaDefinition definition in formulas)
        {
            // When two definitions share a trimmed name, the later one overwrites the earlier;
            // "F1" then "f1 " leaves only the second.
            this.formulas[definition.Name.Trim()] = definition;
        }

        this.formulaVariables = new(StringComparer.OrdinalIgnoreCase);
        foreach ((string Formula, CaftVariableDefinition Variable) membership in formulaVariables)
        {
            string key = membership.Formula.Trim();
            // The first variable seen for a formula creates its list; later ones append, so order
            // of supply is kept and duplicates are not removed.
            if (!this.formulaVariables.TryGetValue(key, out List<CaftVariableDefinition> list))
            {
                list = new();
                this.formulaVariables[key] = list;
            }

            list.Add(membership.Variable);
        }

        this.variables = new(StringComparer.OrdinalIgnoreCase);
        foreach (CaftVariableDefinition definition in variables)
        {
            this.variables[definition.Name.Trim()] = definition;
        }

        this.origins = new(StringComparer.OrdinalIgnoreCase);
        foreach (CaftOriginDefinition definition in origins)
        {
            this.origins[definition.Name.Trim()] = definition;
        }

        this.variantParameters = new(StringComparer.OrdinalIgnoreCase);
        foreach ((int variant, string parameter, string value) in variantParameters)
        {
            // Variant 3 with parameter " LEN" is stored under "3|LEN"; a repeated pair keeps the
            // last value.
            this.variantParameters[VariantKey(variant, parameter)] = value;
        }
    }

    /// <summary>
    /// The name is trimmed before lookup, so a null name throws instead of returning null.
    /// </summary>
    internal CaftFormulaDefinition FindFormula(string name) =>
        formulas.TryGetValue(name.Trim(), out CaftFormulaDefinition definition) ? definition : null;

    // position_variables, in the order they were supplied for the formula.
    internal IReadOnlyList<CaftVariableDefinition> FormulaVariablesOf(string formula) =>
        formulaVariables.TryGetValue(formula.Trim(), out List<CaftVariableDefinition> list)
            ? list
            : Array.Empty<CaftVariableDefinition>();

    /// <summary>
    /// Like FindFormula, this looks up the trimmed name case-insensitively and returns null on a
    /// miss.
    /// </summary>
    internal CaftVariableDefinition FindVariable(string name) =>
        variables.TryGetValue(name.Trim(), out CaftVariableDefinition definition) ? definition : null;

    internal CaftOriginDefinition FindOrigin(string name) =>
        origins.TryGetValue(name.Trim(), out CaftOriginDefinition definition) ? definition : null;

    /// <summary>
    /// Builds its key through VariantKey, matching the constructor, so the parameter's spacing and
    /// case do not matter.
    /// </summary>
    internal string FindVariantParameter(int variant, string parameter) =>
        variantParameters.TryGetValue(VariantKey(variant, parameter), out string value) ? value : null;

    /// <summary>
    /// The variant number is written as-is and only the parameter is trimmed.
    /// </summary>
    private static string VariantKey(int variant, string parameter) => $"{variant}|{parameter.Trim()}";
}
