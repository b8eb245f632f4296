using System.Text.Json.Nodes;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace ValdaVex.Infrastructure.OpenApi;

/// <summary>
/// Document transformer that prepares the OpenAPI document for the Beas Service Layer reference.
/// 
/// It hides:
/// - All paths with an operation tagged Views, Navigation or System
/// - Those tags at document level and their tag groups
/// 
/// and regroups the Beas Service Layer tags by functional area.
/// </summary>
internal class RENRIZADocumentTransformer : IOpenApiDocumentTransformer
{
    // Tags to remove from the OpenAPI document — controllers that are not part of the
    // data model and should not appear in this reference.
    private static readonly HashSet<string> HiddenTags = new()
    {
        "Views",
        "Navigation",
        "System"
    };

    /// <summary>
    /// Order matters: paths are removed before tags, and regrouping comes last. It expects
    /// x-tagGroups to have been written by APIDocumentTransformer already; if it is missing, only
    /// the removals happen.
    /// </summary>
    public Task TransformAsync(
        OpenApiDocument document,
        OpenApiDocumentTransformerContext context,
        CancellationToken cancellationToken)
    {
        // Remove paths that carry a hidden tag.
        RemoveHiddenPaths(document);

        // Remove hidden tags from the document level.
        RemoveHiddenTags(document);

        // Reorganize tag groups for better UI navigation
        ReorganizeRenrizaTagGroups(document);

        return Task.CompletedTask;
    }

    /// <summary>
    /// A path is removed whole when any one of its operations carries a hidden tag. An untagged GET
    /// on the same path is therefore lost as well.
    /// </summary>
    private static void RemoveHiddenPaths(OpenApiDocument document)
    {
        // Remove paths that have any operation with a hidden tag.
        // Materialize keys first so the paths can be removed while iterating the list.
        var pathsToRemove = document.Paths
            .Where(p => p.Value.Operations?.Values.Any(op => op.Tags?.Any(t => t.Name != null && HiddenTags.Contains(t.Name)) == true) == true)
            .Select(p => p.Key)
            .ToList();

        // Removal runs over the materialized key list. Removing while enumerating document.Paths
        // itself would throw.
        foreach (var pathKey in pathsToRemove)
            document.Paths.Remove(pathKey);
    }

    /// <summary>
    /// Matching is case-sensitive, the HashSet default. "views" would not be hidden.
    /// </summary>
    private static void RemoveHiddenTags(OpenApiDocument document)
    {
        // Remove hidden tags from document-level Tags collection
        if (document.Tags == null)
            return;

        // ToList snapshots the matches first, because document.Tags is changed in the loop below.
        var tagsToRemove = document.Tags
            .Where(t => t.Name != null && HiddenTags.Contains(t.Name))
            .ToList();

        foreach (var tag in tagsToRemove)
            document.Tags.Remove(tag);
    }

    /// <summary>
    /// Reorganizes the x-tagGroups extension to:
    /// 1. Remove the tag groups named after hidden tags
    /// 2. Replace the Beas Service Layer group by groups per functional area (e.g., Items, Work Orders, Resources)
    /// </summary>
    private static void ReorganizeRenrizaTagGroups(OpenApiDocument document)
    {
        // Without the extension, or when it is not a JsonNodeExtension holding an array, the
        // method leaves the document unchanged.
        if (document.Extensions == null || !document.Extensions.TryGetValue("x-tagGroups", out var extension))
            return;

        if (extension is not JsonNodeExtension jsonExtension || jsonExtension.Node is not JsonArray tagGroups)
            return;

        var renrizaTags = new List<string>();
        var tagGroupsToRemove = new List<JsonObject>();

        // First pass: collect Services tags and remove hidden tag groups
        foreach (var group in tagGroups.OfType<JsonObject>())
        {
            // Groups without a string-valued "name" are kept untouched.
            if (!group.TryGetPropertyValue("name", out var nameNode) || nameNode is not JsonValue nameValue)
                continue;

            // GetValue<string> throws if "name" holds a number or bool rather than a string.
            var groupName = nameValue.GetValue<string>();

            // Remove hidden tag groups entirely
            if (HiddenTags.Contains(groupName))
            {
                // Matches the group names "Views" and "System" that APIDocumentTransformer writes.
                // Removal is deferred because the array cannot change while it is being
                // enumerated.
                tagGroupsToRemove.Add(group);
                continue;
            }

            // Collect Services tags
            if (groupName == "Beas Service Layer" && group.TryGetPropertyValue("tags", out var tagsNode) && tagsNode is JsonArray tags)
            {
                // Only string-valued array entries are read; a non-string JsonValue would throw in
                // GetValue.
                foreach (var tagValue in tags.OfType<JsonValue>())
                    renrizaTags.Add(tagValue.GetValue<string>());

                // The RENRIZA group is dropped even if it had no tags. In that case no functional
                // groups replace it.
                tagGroupsToRemove.Add(group);
            }
        }

        // Remove old groups
        foreach (var group in tagGroupsToRemove)
            tagGroups.Remove(group);

        // Create new functional groups
        if (renrizaTags.Count > 0)
        {
            // New groups are appended after any remaining groups, so they end up last in the
            // sidebar.
            AddFunctionalGroups(tagGroups, renrizaTags);
        }
    }

    /// <summary>
    /// Organizes Beas Service Layer tags into functional groups for easier navigation in the UI.
    /// Groups include: Items, Work Orders, Resources, Warehouses, Quality Control and Other.
    /// </summary>
    private static void AddFunctionalGroups(JsonArray tagGroups, List<string> renrizaTags)
    {
        // Define functional group categories
        var groupCategories = new Dictionary<string, List<string>>
        {
            ["Items"] = new(),
            ["Work Orders"] = new(),
            ["Resources"] = new(),
            ["Warehouses"] = new(),
            ["Quality Control"] = new(),
            ["Other"] = new()
        };

        // Categorize tags
        foreach (var tag in renrizaTags)
        {
            // The first category that matches wins. For example, "Work Order Items" contains
            // "Item" and lands in Items, not Work Orders.
            var category = FunctionalGroupOf(tag);
            // Every value FunctionalGroupOf returns is a key of groupCategories, so this indexer
            // never throws.
            groupCategories[category].Add(tag);
        }

        // Create x-tagGroups entries for each category with tags
        foreach (var group in groupCategories.OrderBy(g => g.Key))
        {
            // Categories with no tags produce no sidebar group.
            if (group.Value.Count > 0)
            {
                var tagsArray = new JsonArray();
                // Sorting by key orders groups alphabetically ("Items", "Other", "Quality
                // Control", ...), not in the declared order. Tags inside each group are sorted
                // too.
                foreach (var tag in group.Value.OrderBy(t => t))
                    tagsArray.Add(tag);

                tagGroups.Add(new JsonObject
                {
                    ["name"] = group.Key,
                    ["tags"] = tagsArray
                });
            }
        }
    }

    /// <summary>
    /// Determines which functional group a tag belongs to based on its name.
    /// Uses naming patterns to categorize endpoints.
    /// </summary>
    private static string FunctionalGroupOf(string tagName)
    {
        // Check order sets priority: Items, Work Orders, Resources, Warehouses, then Quality
        // Control. A tag matching none falls to "Other".
        if (IsItemRelated(tagName))
            return "Items";

        if (IsWorkOrderRelated(tagName))
            return "Work Orders";

        if (IsResourceRelated(tagName))
            return "Resources";

        if (IsWarehouseRelated(tagName))
            return "Warehouses";

        if (IsQualityControlRelated(tagName))
            return "Quality Control";

        return "Other";
    }

    /// <summary>
    /// All checks are case-insensitive substrings. "RawMaterial" is already covered by "Material",
    /// and "Unit" also matches names such as "Community".
    /// </summary>
    private static bool IsItemRelated(string tagName) =>
        tagName.Contains("Item", StringComparison.OrdinalIgnoreCase) ||
        tagName.Contains("Material", StringComparison.OrdinalIgnoreCase) ||
        tagName.Contains("Scrap", StringComparison.OrdinalIgnoreCase) ||
        tagName.Contains("RawMaterial", StringComparison.OrdinalIgnoreCase) ||
        tagName.Contains("Calculation", StringComparison.OrdinalIgnoreCase) ||
        tagName.Contains("Unit", StringComparison.OrdinalIgnoreCase);

    private static bool IsWorkOrderRelated(string tagName) =>
        tagName.Contains("Work Order", StringComparison.OrdinalIgnoreCase) ||
        tagName.Contains("WorkOrder", StringComparison.OrdinalIgnoreCase) ||
        tagName.Contains("Reservation", StringComparison.OrdinalIgnoreCase) ||
        tagName.Contains("Journal", StringComparison.OrdinalIgnoreCase);

    private static bool IsResourceRelated(string tagName) =>
        tagName.Contains("Resource", StringComparison.OrdinalIgnoreCase);

    private static bool IsWarehouseRelated(string tagName) =>
        tagName.Contains("Warehouse", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The substring "Qc" matches any name holding those two letters in a row, in any case.
    /// </summary>
    private static bool IsQualityControlRelated(string tagName) =>
        tagName.Contains("Qc", StringComparison.OrdinalIgnoreCase) ||
        tagName.Contains("Quality", StringComparison.OrdinalIgnoreCase);
}
