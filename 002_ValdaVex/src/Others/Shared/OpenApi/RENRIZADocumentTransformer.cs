using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;
using System.Text.Json.Nodes;

namespace ValdaVex.Others.Shared.OpenApi
{
    /// <summary>
    /// Optimizes the OpenAPI document for RENRIZA (Beas Service Layer) SDK client generation.
    /// Hides paths/tags specific to BeasWEB web application.
    /// Also reorganizes the x-tagGroups by moving all RENRIZA tags into functional groups
    /// (Items, Work Orders, Resources, Warehouses, Quality Control, Other).
    /// </summary>
    public class RENRIZADocumentTransformer : IOpenApiDocumentTransformer
    {
        /// <summary>
        /// Top-level tags that are specific to BeasWEB web application features.
        /// </summary>
        private static readonly HashSet<string> HiddenTags = new HashSet<string>
        {
            "Views",
            "Navigation",
            "System"
        };

        /// <summary>
        /// Tag group names that are specific to BeasWEB and should be hidden.
        /// </summary>
        private static readonly HashSet<string> HiddenTagGroups = new HashSet<string>
        {
            "Views",
            "Navigation",
            "System"
        };

        /// <summary>
        /// Paths are removed first, then tags, then groups; the group step reads the x-tagGroups
        /// written by APIDocumentTransformer, so that transformer has to run earlier.
        /// </summary>
        public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
        {
            // Step 1: Remove paths and top-level tags specific to BeasWEB
            RemoveHiddenPaths(document);

            // Step 2: Remove hidden tags from the top-level tags array
            RemoveHiddenTags(document);

            // Step 3: Remove hidden tag groups and reorganize RENRIZA tags into functional groups
            ReorganizeRenrizaTagGroups(document);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Remove paths that belong to hidden tags.
        /// </summary>
        private static void RemoveHiddenPaths(OpenApiDocument document)
        {
            // A path is dropped whole if any one of its operations carries a hidden tag, even when
            // its other operations do not.
            var pathsToRemove = document.Paths
                .Where(p => p.Value.Operations != null && p.Value.Operations.Values.Any(op =>
                    op.Tags != null && op.Tags.Any(t => t.Name != null && HiddenTags.Contains(t.Name))))
                .Select(p => p.Key)
                .ToList();

            // Keys are collected into a list first because removing entries while enumerating
            // Paths would invalidate the enumeration.
            foreach (var path in pathsToRemove)
            {
                document.Paths.Remove(path);
            }
        }

        /// <summary>
        /// Remove hidden tags from the document-level tags array.
        /// </summary>
        private static void RemoveHiddenTags(OpenApiDocument document)
        {
            if (document.Tags != null)
            {
                // Copied into a list for the same reason: the loop below mutates document.Tags.
                var tagsToRemove = document.Tags
                    .Where(t => t.Name != null && HiddenTags.Contains(t.Name))
                    .ToList();

                foreach (var tag in tagsToRemove)
                {
                    document.Tags.Remove(tag);
                }
            }
        }

        /// <summary>
        /// Remove hidden tag groups and reorganize RENRIZA tags into functional groups.
        /// Moves all tags from "Beas Service Layer" into functional domain groups.
        /// </summary>
        private static void ReorganizeRenrizaTagGroups(OpenApiDocument document)
        {
            // Without an x-tagGroups extension there is nothing to reorganize and the document is
            // left as it is.
            if (document.Extensions == null || !document.Extensions.TryGetValue("x-tagGroups", out var tagGroupsExt))
                return;

            if (tagGroupsExt is not JsonNodeExtension jsonNodeExt || jsonNodeExt.Node is not JsonArray tagGroups)
                return;

            var renrizaTags = new List<string>();
            var groupsToRemove = new List<JsonObject>();

            // Step 1: Collect tags and identify hidden groups to remove
            foreach (var groupNode in tagGroups.OfType<JsonObject>())
            {
                // Groups without a string name are kept untouched.
                if (!groupNode.TryGetPropertyValue("name", out var nameNode) || nameNode is not JsonValue nameValue)
                    continue;

                var groupName = nameValue.GetValue<string>();

                // Hide specific BeasWEB groups
                if (HiddenTagGroups.Contains(groupName))
                {
                    groupsToRemove.Add(groupNode);
                    continue;
                }

                // Extract tags from Beas Service Layer group
                if (groupName == "Beas Service Layer" && groupNode.TryGetPropertyValue("tags", out var tagsNode))
                {
                    // The service-layer group is removed only when its tags are an array;
                    // otherwise it stays in place.
                    if (tagsNode is JsonArray tagsArray)
                    {
                        foreach (var tagValue in tagsArray.OfType<JsonValue>())
                        {
                            renrizaTags.Add(tagValue.GetValue<string>());
                        }
                        groupsToRemove.Add(groupNode); // Remove "Beas Service Layer" group
                    }
                }
            }

            // Step 2: Remove hidden and replaced groups
            foreach (var groupNode in groupsToRemove)
            {
                // Removal is deferred until after the scan so the array is not changed while it is
                // being enumerated.
                tagGroups.Remove(groupNode);
            }

            // Step 3: Create functional groups with RENRIZA tags
            if (renrizaTags.Count > 0)
            {
                // A tag goes into the first group whose test matches, in the order checked below;
                // "Unit of Work" would land in Items because "unit" is tested before "work order".
                var organizedGroups = new Dictionary<string, List<string>>
                {
                    ["Items"] = new(),
                    ["Work Orders"] = new(),
                    ["Resources"] = new(),
                    ["Warehouses"] = new(),
                    ["Quality Control"] = new(),
                    ["Other"] = new()
                };

                foreach (var tagName in renrizaTags)
                {
                    if (IsItemRelated(tagName))
                        organizedGroups["Items"].Add(tagName);
                    else if (IsWorkOrderRelated(tagName))
                        organizedGroups["Work Orders"].Add(tagName);
                    else if (IsResourceRelated(tagName))
                        organizedGroups["Resources"].Add(tagName);
                    else if (IsWarehouseRelated(tagName))
                        organizedGroups["Warehouses"].Add(tagName);
                    else if (IsQualityControlRelated(tagName))
                        organizedGroups["Quality Control"].Add(tagName);
                    else
                        organizedGroups["Other"].Add(tagName);
                }

                // Step 4: Add functional groups to x-tagGroups
                AddFunctionalGroups(tagGroups, organizedGroups);
            }
        }

        /// <summary>
        /// Add functional groups to x-tagGroups array.
        /// </summary>
        private static void AddFunctionalGroups(JsonArray tagGroups, Dictionary<string, List<string>> organizedGroups)
        {
            // Groups are emitted alphabetically by name, so "Other" sorts before "Quality Control"
            // rather than last; empty groups are skipped.
            foreach (var (groupName, tags) in organizedGroups.OrderBy(g => g.Key))
            {
                if (tags.Count > 0)
                {
                    var tagsArray = new JsonArray();
                    foreach (var tag in tags.OrderBy(t => t))
                    {
                        tagsArray.Add(tag);
                    }

                    tagGroups.Add(new JsonObject
                    {
                        ["name"] = groupName,
                        ["tags"] = tagsArray
                    });
                }
            }
        }

        /// <summary>
        /// Check if a tag name is related to items/materials.
        /// </summary>
        private static bool IsItemRelated(string tagName)
        {
            var lowerTag = tagName.ToLowerInvariant();
            // The lowering is redundant with the case-insensitive comparisons. Substring matching
            // is broad: any tag containing "unit" or "item" lands here.
            return lowerTag.Contains("item", StringComparison.OrdinalIgnoreCase) ||
                   lowerTag.Contains("material", StringComparison.OrdinalIgnoreCase) ||
                   lowerTag.Contains("scrap", StringComparison.OrdinalIgnoreCase) ||
                   lowerTag.Contains("rawmaterial", StringComparison.OrdinalIgnoreCase) ||
                   lowerTag.Contains("calculation", StringComparison.OrdinalIgnoreCase) ||
                   lowerTag.Contains("unit", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Check if a tag name is related to work orders/operations.
        /// </summary>
        private static bool IsWorkOrderRelated(string tagName)
        {
            var lowerTag = tagName.ToLowerInvariant();
            return lowerTag.Contains("work order", StringComparison.OrdinalIgnoreCase) ||
                   lowerTag.Contains("workorder", StringComparison.OrdinalIgnoreCase) ||
                   lowerTag.Contains("reservation", StringComparison.OrdinalIgnoreCase) ||
                   lowerTag.Contains("journal", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Check if a tag name is related to resources/machines.
        /// </summary>
        private static bool IsResourceRelated(string tagName)
        {
            var lowerTag = tagName.ToLowerInvariant();
            return lowerTag.Contains("resource", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Check if a tag name is related to warehouses/stock.
        /// </summary>
        private static bool IsWarehouseRelated(string tagName)
        {
            var lowerTag = tagName.ToLowerInvariant();
            return lowerTag.Contains("warehouse", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Check if a tag name is related to quality control.
        /// </summary>
        private static bool IsQualityControlRelated(string tagName)
        {
            var lowerTag = tagName.ToLowerInvariant();
            // "qc" matches as a substring anywhere in the name.
            return lowerTag.Contains("qc", StringComparison.OrdinalIgnoreCase) ||
                   lowerTag.Contains("quality", StringComparison.OrdinalIgnoreCase);
        }
    }
}
