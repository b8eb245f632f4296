/*
 * Both public methods walk the tree breadth-first: each pass runs one query per table for all
 * codes of the current level, hangs the new children on their parents and queues those still to
 * expand. The number of queries therefore grows with depth, not with node count. Item names are
 * cached in one dictionary that LoadNamesAsync fills across passes. Once nothing is queued, Result
 * walks the finished tree to count nodes and find the deepest level.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.ItemStructure;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.ItemStructure;

/// <summary>
/// Builds the item structure tree from the bill of materials (BEAS_STL) and the routing
/// (BEAS_APL): downwards from an item to its materials and operations, or upwards from a
/// material to the items that use it. Lines marked inactive ("N") are left out. A code that is
/// already on the path from the root is not expanded again, so cyclic bills of materials end.
/// </summary>
public class ItemStructureService : IItemStructureRepository
{
    /// <summary>Deepest level that is expanded (the root is level 0).</summary>
    internal const int MaximumLevels = 20;

    private readonly BeasDbContext beasContext;

    public ItemStructureService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<ItemStructureResultDto> GetItemStructureAsync(string itemCode, CancellationToken ct)
    {
        string code = itemCode.Trim();
        var root = new ItemStructureNodeDto { NodeType = ItemStructureNodeType.Item, Id = code, Code = code, Level = 0 };
        var names = new Dictionary<string, string?>();
        // Each queued node carries its own copy of the codes on its path, so the cycle check is
        // per branch. A → B → A adds the second A as a leaf without expanding it, while a material
        // used in two separate branches is expanded in both.
        var level = new List<(ItemStructureNodeDto Node, HashSet<string> Path)> { (root, [code]) };

        while (level.Count > 0)
        {
            var codes = level.Select(x => x.Node.Code).Distinct().ToList();
            await LoadNamesAsync(names, codes, ct);
            // Active materials of every code in the level, grouped by trimmed item code so they
            // match the trimmed node codes; routing lines below have no inactive filter.
            var materials = (await beasContext.ItemMaterials.AsNoTracking()
                    .Where(m => codes.Contains(m.ItemCode) && m.IsActiveRaw != "N")
                    .ToListAsync(ct))
                .ToLookup(m => m.ItemCode.Trim());
            var operations = (await beasContext.ItemRoutings.AsNoTracking()
                    .Where(o => codes.Contains(o.ItemCode))
                    .ToListAsync(ct))
                .ToLookup(o => o.ItemCode.Trim());

            var next = new List<(ItemStructureNodeDto, HashSet<string>)>();
            foreach (var (node, path) in level)
            {
                node.Description ??= names.GetValueOrDefault(node.Code);
                // Materials come in PositionId order, and each Id extends the parent's, keeping
                // Ids unique along a path: root A with a material at position 10 gives A/M10, and
                // an operation 20 under it gives A/M10/O20.
                foreach (ItemMaterialDB m in materials[node.Code].OrderBy(m => m.PositionId))
                {
                    string materialCode = (m.MaterialCode ?? string.Empty).Trim();
                    var child = new ItemStructureNodeDto
                    {
                        NodeType = ItemStructureNodeType.Material,
                        Id = $"{node.Id}/M{m.PositionId}",
                        Code = materialCode,
                        Description = m.MaterialDescription,
                        Quantity = m.InputQuantity,
                        Unit = m.InputUnitCode,
                        LinkedOperation = m.LinkedOperation,
                        Level = node.Level + 1
                    };
                    node.Children.Add(child);
                    // A material without a code still gets a node but is never expanded. Children
                    // at level 20 are not queued, so the tree ends at level MaximumLevels.
                    if (materialCode.Length > 0 && child.Level < MaximumLevels && !path.Contains(materialCode))
                        next.Add((child, new HashSet<string>(path) { materialCode }));
                }
                // Operations are always leaves and come after the materials of the same parent.
                foreach (ItemRoutingDB o in operations[node.Code].OrderBy(o => o.PositionId))
                {
                    node.Children.Add(new ItemStructureNodeDto
                    {
                        NodeType = ItemStructureNodeType.Operation,
                        Id = $"{node.Id}/O{o.PositionId}",
                        Code = (o.OperationCode ?? string.Empty).Trim(),
                        Description = o.OperationDescription,
                        ResourceCode = o.ResourceCode?.Trim(),
                        SetupTime = o.SetupTime,
                        ProcessTime = o.ProcessTime,
                        Level = node.Level + 1
                    });
                }
            }
            level = next;
        }

        return Result(code, names.GetValueOrDefault(code), root);
    }

    public async Task<ItemStructureResultDto> GetWhereUsedAsync(string materialCode, CancellationToken ct)
    {
        string code = materialCode.Trim();
        var root = new ItemStructureNodeDto { NodeType = ItemStructureNodeType.Material, Id = code, Code = code, Level = 0 };
        var names = new Dictionary<string, string?>();
        var level = new List<(ItemStructureNodeDto Node, HashSet<string> Path)> { (root, [code]) };

        while (level.Count > 0)
        {
            var codes = level.Select(x => x.Node.Code).Distinct().ToList();
            var uses = (await beasContext.ItemMaterials.AsNoTracking()
                    .Where(m => m.MaterialCode != null && codes.Contains(m.MaterialCode) && m.IsActiveRaw != "N")
                    .ToListAsync(ct))
                .ToLookup(m => m.MaterialCode!.Trim());
            // Names are loaded for the current codes and for every parent found, so each parent
            // node already has its Description when it is built.
            await LoadNamesAsync(names, codes.Concat(uses.SelectMany(g => g).Select(m => m.ItemCode.Trim())).Distinct().ToList(), ct);

            var next = new List<(ItemStructureNodeDto, HashSet<string>)>();
            foreach (var (node, path) in level)
            {
                node.Description ??= names.GetValueOrDefault(node.Code);
                // Parents come in item code and then position order, and the Id adds the parent
                // code and position, e.g. M1/A#10; an item that uses the material twice gives two
                // nodes.
                foreach (ItemMaterialDB m in uses[node.Code].OrderBy(m => m.ItemCode).ThenBy(m => m.PositionId))
                {
                    string parentCode = m.ItemCode.Trim();
                    var parent = new ItemStructureNodeDto
                    {
                        NodeType = ItemStructureNodeType.Item,
                        Id = $"{node.Id}/{parentCode}#{m.PositionId}",
                        Code = parentCode,
                        Description = names.GetValueOrDefault(parentCode),
                        Quantity = m.InputQuantity,
                        Unit = m.InputUnitCode,
                        LinkedOperation = m.LinkedOperation,
                        Level = node.Level + 1
                    };
                    node.Children.Add(parent);
                    // Same level cap and per-branch cycle check as the downward walk.
                    if (parent.Level < MaximumLevels && !path.Contains(parentCode))
                        next.Add((parent, new HashSet<string>(path) { parentCode }));
                }
            }
            level = next;
        }

        return Result(code, names.GetValueOrDefault(code), root);
    }

    private async Task LoadNamesAsync(Dictionary<string, string?> names, List<string> codes, CancellationToken ct)
    {
        // Only codes not yet in the dictionary are queried. Every missing code is first set to
        // null, so a code with no item row is remembered and not queried again; found names then
        // overwrite those entries under the trimmed item code.
        var missing = codes.Where(c => !names.ContainsKey(c)).ToList();
        if (missing.Count == 0) return;
        var rows = await beasContext.Items.AsNoTracking()
            .Where(i => missing.Contains(i.ItemCode))
            .Select(i => new { i.ItemCode, i.ItemName })
            .ToListAsync(ct);
        foreach (var c in missing) names[c] = null;
        foreach (var r in rows) names[r.ItemCode.Trim()] = r.ItemName;
    }

    private static ItemStructureResultDto Result(string code, string? name, ItemStructureNodeDto root)
    {
        // Counts every node, root included, with an explicit stack and keeps the largest Level as
        // depth: a root with two materials, one of which has an operation, gives 4 nodes and depth
        // 2.
        int total = 0, depth = 0;
        var stack = new Stack<ItemStructureNodeDto>([root]);
        while (stack.Count > 0)
        {
            var n = stack.Pop();
            total++;
            depth = Math.Max(depth, n.Level);
            foreach (var c in n.Children) stack.Push(c);
        }
        return new ItemStructureResultDto { ItemCode = code, ItemName = name, RootNode = root, TotalNodes = total, MaxDepth = depth };
    }
}
