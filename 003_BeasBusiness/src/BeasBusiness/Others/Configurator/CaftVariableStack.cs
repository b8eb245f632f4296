namespace BeasBusiness.Others.Configurator;

/// <summary>
/// Run-time variable values for the CAFT interpreter, kept in memory.
///
/// - It is a stack of levels. <see cref="Push"/> opens one and carries the
///   'global' values of the level below into it; <see cref="Pop"/> closes it
///   and hands its 'global' values downward.
/// - Values write to the current level, and every lookup tries the CURRENT
///   level only — no walk down the stack.
/// - Only 'global' validity survives a level close.
/// - An unset variable reads as empty ("" not 0).
/// </summary>
internal sealed class CaftVariableStack
{
    private readonly List<Dictionary<string, StackEntry>> levels = [];

    internal CaftVariableStack()
    {
        // There is always a bottom level to write to.
        Push();
    }

    internal void Push()
    {
        var level = new Dictionary<string, StackEntry>(StringComparer.OrdinalIgnoreCase);
        if (levels.Count > 0)
        {
            // Only the level directly below is copied, and only its global entries;
            // position-scoped values stay behind.
            foreach (var entry in levels[^1])
            {
                if (entry.Value.IsGlobal)
                {
                    level[entry.Key] = entry.Value;
                }
            }
        }

        levels.Add(level);
    }

    internal void Pop()
    {
        // The bottom level is never removed, so a Pop without a matching Push leaves the stack
        // unchanged.
        if (levels.Count <= 1)
        {
            return;
        }

        var closed = levels[^1];
        var below = levels[^2];
        foreach (var entry in closed)
        {
            if (entry.Value.IsGlobal)
            {
                // Globals from the closed level overwrite same-named entries below, so the inner
                // value wins after Pop.
                below[entry.Key] = entry.Value;
            }
        }

        levels.RemoveAt(levels.Count - 1);
    }

    /// <summary>
    /// Looks a value up in the current level only. The out value is the raw
    /// string stored; converting it to a number or a boolean is the caller's
    /// job.
    /// </summary>
    internal bool TryGet(string name, out string value)
    {
        // Names are trimmed and compared case-insensitively, so " Len" and "LEN" are the same
        // variable.
        if (levels[^1].TryGetValue(name.Trim(), out var entry))
        {
            value = entry.Value;
            return true;
        }

        value = string.Empty;
        return false;
    }

    internal void Set(string name, string value, string? validity)
    {
        // An empty validity gives position scope.
        if (string.IsNullOrWhiteSpace(validity))
        {
            levels[^1][name.Trim()] = new StackEntry(value, false);
            return;
        }

        // Any validity other than "global", including "position" or an unknown word, gives
        // position scope.
        var isGlobal = string.Equals(validity.Trim(), "global", StringComparison.OrdinalIgnoreCase);
        // A later Set replaces both the value and the scope of the existing entry.
        levels[^1][name.Trim()] = new StackEntry(value, isGlobal);
    }

    /// <summary>One variable at one level: its value and whether it survives a level close.</summary>
    private readonly record struct StackEntry(string Value, bool IsGlobal);
}
