using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;
using System.Text.Json.Nodes;

namespace ValdaVex.Others.Shared.OpenApi
{
    /// <summary>
    /// Configures the OpenAPI document used by client SDK generators
    /// (Kiota, NSwag, openapi-generator) and human readers.
    /// Groups the tags of RENRIZA, View and System paths into x-tagGroups.
    /// </summary>
    public class APIDocumentTransformer : IOpenApiDocumentTransformer
    {
        /// <summary>
        /// The three prefixes are matched independently, so a tag used under two prefixes appears
        /// in both groups.
        /// </summary>
        public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
        {
            // Collect tags used by paths under each prefix
            var renrizaTags = CollectTagsByPrefix(document, "/api/renriza/");
            // Prefixes end with "/" so "/api/viewsX" does not count as a views path.
            var viewsTags = CollectTagsByPrefix(document, "/api/views/");
            var systemTags = CollectTagsByPrefix(document, "/api/system/");

            // Build the x-tagGroups extension so clients just work
            AddTagGroups(document, renrizaTags, viewsTags, systemTags);

            // Document the audit-trail mechanism once per spec so SDK
            // consumers (Kiota, NSwag, …) can discover it from the official
            // OpenAPI description without reading Beas-specific docs.
            AddAuditReasonNote(document);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Collect all unique tags used by operations under the given URL prefix.
        /// </summary>
        private static JsonArray CollectTagsByPrefix(OpenApiDocument document, string prefix)
        {
            // The set removes duplicates when several operations share a tag.
            var tags = new HashSet<string>();

            foreach (var path in document.Paths)
            {
                // The comparison ignores case, so "/API/RENRIZA/..." paths are grouped too.
                if (!path.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (path.Value.Operations == null) continue;

                foreach (var operation in path.Value.Operations.Values)
                {
                    if (operation.Tags == null) continue;
                    foreach (var tag in operation.Tags)
                    {
                        if (tag.Name != null)
                            tags.Add(tag.Name);
                    }
                }
            }

            var array = new JsonArray();
            // Tags are sorted ordinally so the emitted document is stable between runs.
            foreach (var tag in tags.OrderBy(t => t))
                array.Add(tag);

            return array;
        }

        /// <summary>
        /// Add x-tagGroups extension to the document with groups based on URL prefixes.
        /// Only includes groups that actually have tags.
        /// </summary>
        private static void AddTagGroups(OpenApiDocument document, JsonArray renrizaTags, JsonArray viewsTags, JsonArray systemTags)
        {
            // Group order here is the order clients display: service layer, then Views, then
            // System.
            var tagGroups = new JsonArray();

            if (renrizaTags.Count > 0)
            {
                // This group name is matched literally by RENRIZADocumentTransformer, so renaming it
                // breaks the regrouping there.
                tagGroups.Add(new JsonObject
                {
                    ["name"] = "Beas Service Layer",
                    ["tags"] = renrizaTags
                });
            }

            if (viewsTags.Count > 0)
            {
                tagGroups.Add(new JsonObject
                {
                    ["name"] = "Views",
                    ["tags"] = viewsTags
                });
            }

            if (systemTags.Count > 0)
            {
                tagGroups.Add(new JsonObject
                {
                    ["name"] = "System",
                    ["tags"] = systemTags
                });
            }

            // With no tagged paths at all, the extension is left out rather than written as an
            // empty array.
            if (tagGroups.Count > 0)
            {
                // The extension value replaces any x-tagGroups already present.
                document.Extensions ??= new Dictionary<string, IOpenApiExtension>();
                document.Extensions["x-tagGroups"] = new JsonNodeExtension(tagGroups);
            }
        }

        /// <summary>
        /// Append a documentation section to <c>info.description</c> explaining
        /// how to use the <c>X-Audit-Reason</c> header. The note is operation-
        /// agnostic — it applies to every request whose target entity is
        /// configured with <c>REQUIRESREASON = 1</c> in <c>BEASWEB_AUDIT_CONFIG</c>.
        /// </summary>
        private static void AddAuditReasonNote(OpenApiDocument document)
        {
            document.Info ??= new OpenApiInfo();

            var existingDescription = document.Info.Description ?? string.Empty;

            // Skips the append when the header is already mentioned, so running the transformer
            // twice does not duplicate the section.
            if (existingDescription.Contains("X-Audit-Reason"))
                return;

            const string noteSection =
@"## Audit trail — `X-Audit-Reason` header

Beas keeps a tamper-evident audit log of every change to business entities flagged as
**auditable** (see `BEASWEB_AUDIT_CONFIG`). Some entities are configured to require a
**justification** for every modification (column `REQUIRESREASON = 1`). This is
typical for regulated industries (21 CFR Part 11, GxP, ISO 13485).

### How to comply

Send the reason as an HTTP header on any mutating request (`POST`, `PUT`, `PATCH`,
`DELETE`):

```http
PATCH /api/renriza/RawMaterials('WST-001') HTTP/1.1
Content-Type: application/json
X-Audit-Reason: Updated price after vendor renegotiation

{ ""Price"": 14.20 }
```

**One request is enough.** The reason is recorded together with the change in
`BEASWEB_AUDIT_LOG.REASON`.

### What happens if the header is missing

If the entity requires a reason and the header is empty, the request is rejected with
**HTTP 400** and a structured error body so clients can prompt the user (or supply a
default) and retry:

```json
{
  ""Error"": {
    ""Code"": 400,
    ""Message"": ""A reason is required to modify 'RawMaterial'."",
    ""AuditReasonRequired"": true,
    ""AuditEntityName"": ""RawMaterial""
  }
}
```

Read-only requests (`GET`) and entities not in `BEASWEB_AUDIT_CONFIG` (or with
`REQUIRESREASON = 0`) never require the header.

### Recommendations for integrations

- **Service accounts**: hard-code a stable, descriptive reason per integration
  (for example `Sync from SAP B1 - DocEntry {n}`) so audits trace back to the source.
- **Bulk imports**: temporarily clear `REQUIRESREASON` for the target entity, run
  the import, then restore it. The config change itself is recorded.
- **Charset**: keep the value plain UTF-8 text up to 1000 characters.";

            // On an empty description the result starts with a line break before the section.
            document.Info.Description = existingDescription + "\r\n" + noteSection;
        }
    }
}
