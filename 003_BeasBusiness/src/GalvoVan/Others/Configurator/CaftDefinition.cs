namespace BeasBusiness.Others.Configurator;

/// <summary>
/// One origin in the CAFT script, carried across in its own right.
/// </summary>
internal record CaftOriginDefinition
{
    /// <summary>The origin name, which variables and formulas refer to.</summary>
    public required string Name { get; init; }

    /// <summary>The origin's kind code; see <see cref="CaftResolver"/> for what each one means here.</summary>
    public string? Kind { get; init; }

    /// <summary>The value the origin carries.</summary>
    public string? Value { get; init; }

    /// <summary>The script a script-kind origin runs.</summary>
    public string? Script { get; init; }
}

/// <summary>
/// Outcome of resolving one assignment or variable: exactly one of a value, a pending operator
/// question or an unsupported reason is meant to be set, and the factory methods below each set
/// only one.
/// </summary>
internal record CaftResolution
{
    /// <summary>The resolved value.</summary>
    public string? Value { get; init; }

    /// <summary>The variable that still needs an operator answer, or <c>null</c>.</summary>
    public CaftVariableDefinition? PendingVariable { get; init; }

    /// <summary>The line the pending answer is filed under.</summary>
    public int PendingScopeLineNumber { get; init; }

    /// <summary>The formula whose evaluation needs the answer, or <c>null</c> when the variable is not in one.</summary>
    public string? PendingFormula { get; init; }

    /// <summary>Why the configuration stops here, or <c>null</c> when there is none.</summary>
    public string? UnsupportedReason { get; init; }

    /// <summary>True when resolution stopped on a question the operator has to answer.</summary>
    public bool NeedsInput { get => PendingVariable is not null; }

    /// <summary>True when resolution stopped on something that is not supported here.</summary>
    public bool IsUnsupported { get => UnsupportedReason is not null; }

    /// <summary>True when every part of the assignment has a value.</summary>
    public bool IsResolved { get => !NeedsInput && !IsUnsupported; }

    /// <summary>
    /// A null or blank value still counts as resolved; the callers decide whether that leads to
    /// asking the operator.
    /// </summary>
    internal static CaftResolution Resolved(string? value) =>
        new() { Value = value };

    internal static CaftResolution Unsupported(string reason) =>
        new() { UnsupportedReason = reason };

    /// <summary>The code of the unsupported case, or <c>null</c>.</summary>
    public string? UnsupportedCode { get; init; }

    /// <summary>Named details of the unsupported case.</summary>
    public IReadOnlyList<(string Name, string Value)> UnsupportedDetails { get; init; } = [];

    internal static CaftResolution Unsupported(string code, string reason, params (string Name, string Value)[] details) =>
        new() { UnsupportedCode = code, UnsupportedReason = reason, UnsupportedDetails = details };

    /// <summary>
    /// The variable passed here already carries the memory key as its name, so the answer can be
    /// filed under the same key it is later read back with.
    /// </summary>
    internal static CaftResolution NeedsAnswer(CaftVariableDefinition variable, int scopeLineNumber, string? formula) =>
        new() { PendingVariable = variable, PendingScopeLineNumber = scopeLineNumber, PendingFormula = formula };
}
