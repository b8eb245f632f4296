namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

/// <summary>One component instance, the point a stepwise trace grows from.</summary>
internal sealed class TraceNode
{
    public required string NodeId { get; init; }

    /// <summary>Absent on the root, which is the instance the user searched for.</summary>
    public TraceNode? Parent { get; init; }

    public int Level { get; init; }
    public required string ItemCode { get; init; }
    public required string DistNumber { get; init; }
    public int? SysNumber { get; init; }
    public decimal? Quantity { get; init; }

    /// <summary>How the link that created this node read, or <c>root</c>.</summary>
    public required string LinkType { get; init; }

    /// <summary>
    /// Set when the level bound stopped the walk before this node's remaining links were followed.
    /// </summary>
    public bool NotExpanded { get; set; }

    /// <summary>A node without a system number was never posted, so it has no log positions to follow.</summary>
    public bool StandingOrder => SysNumber is null;

    /// <summary>
    /// Identity is item plus distribution number only; SysNumber is not part of it, so instances
    /// sharing both count as the same batch.
    /// </summary>
    public (string Item, string Serial) Key => (ItemCode, DistNumber);

    public static TraceNode Root(string itemCode, string distNumber, int? sysNumber) => new()
    {
        NodeId = "0",
        ItemCode = itemCode,
        DistNumber = distNumber,
        SysNumber = sysNumber,
        LinkType = "root"
    };

    /// <summary>
    /// The index is the node count at creation, so ids are unique within one trace and the root's
    /// "0" is never reused.
    /// </summary>
    public static TraceNode Child(int index, TraceNode parent, TraceLink link) => new()
    {
        NodeId = index.ToString(global::System.Globalization.CultureInfo.InvariantCulture),
        Parent = parent,
        Level = parent.Level + 1,
        ItemCode = link.ItemCode,
        DistNumber = link.DistNumber,
        SysNumber = link.SysNumber,
        Quantity = link.Quantity,
        LinkType = link.LinkType
    };

    /// <summary>
    /// Whether a batch appears anywhere on this node's path: the loop check used when batches
    /// may repeat across routes.
    /// </summary>
    public bool IsOnPath((string Item, string Serial) key)
    {
        // The walk includes this node itself, so a link back to the current batch counts as a
        // loop.
        for (var node = this; node is not null; node = node.Parent)
        {
            if (node.Key == key) return true;
        }

        return false;
    }
}

/// <summary>One issue or receipt of a batch instance, whichever way the link was read.</summary>
internal sealed class TraceLink
{
    public required string ItemCode { get; init; }
    public required string DistNumber { get; init; }
    public int? SysNumber { get; init; }
    public decimal? Quantity { get; init; }
    public required string LinkType { get; init; }

    public (string Item, string Serial) Key => (ItemCode, DistNumber);
}
