namespace BeasBusiness.Others.Configurator;

/// <summary>
/// Frames of configurator variables. A new frame starts with the global entries of its
/// caller only; local entries disappear when the frame closes, while global entries are
/// copied back into the caller's frame.
/// </summary>
internal sealed class CaftVariableStack
{
    private readonly List<Dictionary<string, StackEntry>> levels = [];

    /// <summary>
    /// There is always at least one frame, so levels[^1] in TryGet and Set never runs on an empty
    /// list.
    /// </summary>
    internal CaftVariableStack() => Push();

    internal void Push()
    {
        // Names are case-insensitive and trimmed in TryGet and Set, so "Width" and " width" refer
        // to one entry.
        var level = new Dictionary<string, StackEntry>(StringComparer.OrdinalIgnoreCase);

        if (levels.Count > 0)
            foreach (var entry in levels[^1])
                if (entry.Value.IsGlobal)
                    level[entry.Key] = entry.Value;

        levels.Add(level);
    }

    internal void Pop()
    {
        // The bottom frame is never removed; an unmatched Pop does nothing.
        if (levels.Count <= 1) return;

        var top = levels[^1];
        var caller = levels[^2];

        // Globals are written back before the frame is dropped. A global set or changed in the
        // callee overwrites the caller's entry, and locals are discarded.
        foreach (var entry in top)
            if (entry.Value.IsGlobal)
                caller[entry.Key] = entry.Value;

        levels.RemoveAt(levels.Count - 1);
    }

    internal bool TryGet(string name, out string value)
    {
        // Only the current frame is searched. A caller's local is invisible here because Push
        // copies globals only.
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
        // Without a validity nothing is stored, and the call is silently ignored.
        if (string.IsNullOrWhiteSpace(validity)) return;

        // Any non-blank validity other than "global" makes the entry local.
        var global = string.Equals(validity.Trim(), "global", StringComparison.OrdinalIgnoreCase);
        levels[^1][name.Trim()] = new StackEntry(value, global);
    }

    private readonly record struct StackEntry(string Value, bool IsGlobal);
}
