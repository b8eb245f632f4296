namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

/// <summary>
/// Grows the route breadth-first: one round of <see cref="BatchTraceLinks"/> lookups per level.
/// The level past the bound is kept as leaves, unexpanded, and marked where links remain.
/// </summary>
internal sealed class BatchTraceWalk(
    BatchTraceLinks links,
    BatchTraceSettings settings)
{
    private readonly List<TraceNode> nodes = [];
    private readonly HashSet<(string Item, string Serial)> visited = [];

    public bool Truncated { get; private set; }

    public async Task<IReadOnlyList<TraceNode>> RunAsync(TraceNode root, CancellationToken ct)
    {
        Add(root);

        var level = new List<TraceNode> { root };
        // Truncation ends the loop even if children remain, so no level is fetched after the row
        // bound is hit.
        while (level.Count > 0 && !Truncated)
        {
            // Links are fetched before the bound check because the last level needs them to decide
            // NotExpanded.
            var components = await links.FindAsync(level, ct);

            // All nodes in one level share the same Level, so the first stands for the whole
            // batch; level MaxLevel + 1 is kept as leaves.
            if (level[0].Level > settings.MaxLevel)
            {
                MarkNotExpanded(level, components);
                break;
            }

            level = AddChildren(level, components);
        }

        return nodes;
    }

    private List<TraceNode> AddChildren(
        IReadOnlyList<TraceNode> parents,
        Dictionary<(string Item, string Serial), List<TraceLink>> found)
    {
        var children = new List<TraceNode>();

        foreach (var parent in parents)
        {
            foreach (var link in LinksOf(parent, found))
            {
                // Links already excluded are skipped before the row check, so rejected links never
                // trip truncation.
                if (!CanFollow(parent, link))
                    continue;

                // The root counts toward MaxRows, so with MaxRows 200 at most 199 children are
                // added; the partial level is still returned and walked no further.
                if (nodes.Count >= settings.MaxRows)
                {
                    Truncated = true;
                    return children;
                }

                var node = TraceNode.Child(nodes.Count, parent, link);
                Add(node);
                children.Add(node);
            }
        }

        return children;
    }

    /// <summary>
    /// Decides, for each node of a level whose expansion the bound cut short, whether its links
    /// would still have been followed, and records that in <c>NotExpanded</c>.
    /// </summary>
    private void MarkNotExpanded(
        IReadOnlyList<TraceNode> level,
        Dictionary<(string Item, string Serial), List<TraceLink>> found)
    {
        foreach (var node in level)
            node.NotExpanded = LinksOf(node, found).Any(link => CanFollow(node, link));
    }

    /// <summary>
    /// Unique mode rejects any batch seen anywhere in the trace; otherwise only a batch already on
    /// this node's own ancestor path is rejected, which stops cycles but allows repeats across
    /// routes.
    /// </summary>
    private bool CanFollow(TraceNode parent, TraceLink link) => settings.Unique
        ? !visited.Contains(link.Key)
        : !parent.IsOnPath(link.Key);

    /// <summary>
    /// A node with no entry in the lookup gets an empty list, so it yields no children and is not
    /// marked NotExpanded.
    /// </summary>
    private static List<TraceLink> LinksOf(
        TraceNode node,
        Dictionary<(string Item, string Serial), List<TraceLink>> found) =>
        found.TryGetValue(node.Key, out var components) ? components : [];

    /// <summary>
    /// Every added node is recorded as visited, including the root, so the searched batch cannot
    /// reappear in unique mode.
    /// </summary>
    private void Add(TraceNode node)
    {
        nodes.Add(node);
        visited.Add(node.Key);
    }
}
