/*
 * Rewrites a generated OpenAPI document in place before it is served. It groups operation tags by
 * URL prefix into an x-tagGroups extension and appends two Markdown sections to the document's
 * Info.Description. TransformAsync runs its steps in a fixed order: it collects the tags for each
 * of three path prefixes, builds the group array from them, then appends the errors note and the
 * audit note. Both notes append to the same description, and each checks for its own heading
 * first, so transforming the same document twice does not duplicate either section. All work is
 * synchronous.
 */
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace ValdaVex.Infrastructure.OpenApi;

/// <summary>
/// Document transformer that splits the OpenAPI document in three separate groups:
/// - Services: endpoints under /api/renriza/
/// - Views: endpoints under /api/views/
/// - System: endpoints under /api/system/
/// </summary>
internal class APIDocumentTransformer : IOpenApiDocumentTransformer
{
    /// <summary>Scalar sidebar group for the Beas Service Layer (/api/renriza/*).</summary>
    private const string TagGroupRenriza = "Beas Service Layer";

    /// <summary>
    /// The call order fixes the layout of the description: the errors section is appended first,
    /// and the audit trail section follows it.
    /// </summary>
    public Task TransformAsync(
        OpenApiDocument document,
        OpenApiDocumentTransformerContext context,
        CancellationToken cancellationToken)
    {
        // Collect the distinct tags used by each endpoint group, sorted by name.
        var renrizaTags = CollectTagsByPrefix(document, "/api/renriza/");
        // Tags are collected per prefix on their own, so a tag used under both /api/renriza/ and
        // /api/views/ shows up in both sidebar groups.
        var viewsTags = CollectTagsByPrefix(document, "/api/views/");
        // A path under none of the three prefixes adds its tags to no group, so those tags are
        // missing from x-tagGroups.
        var systemTags = CollectTagsByPrefix(document, "/api/system/");

        // Add the x-tagGroups extension so Scalar sidebar groups them.
        AddTagGroups(document, renrizaTags, viewsTags, systemTags);

        // Add global Beas error contract documentation to the main API
        AddErrorContractNote(document);

        // Add the audit-reason documentation (applies to all Beas services)
        AddAuditReasonNote(document);

        // Nothing here awaits, so a completed task is returned once the document has been changed.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the sorted, distinct names of every tag on any operation whose path starts with the
    /// prefix. For example, /api/views/A tagged Orders and /api/views/B tagged Items and Orders
    /// give ["Items","Orders"].
    /// </summary>
    private static JsonArray CollectTagsByPrefix(OpenApiDocument document, string prefix)
    {
        // The set uses the default case-sensitive comparer, so "Items" and "items" stay as two
        // separate tags.
        var tags = new HashSet<string>();

        // Each path key is tested once against the prefix. Matching is case-insensitive, so
        // /API/Views/X still counts under /api/views/.
        foreach (var path in document.Paths)
        {
            // A prefix match, so "/api/renriza/" matches "/api/renriza/Items" but not "/api/bslx".
            if (!path.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                continue;

            // A path item can have no operations. Such paths are skipped instead of being
            // dereferenced.
            var operations = path.Value.Operations;
            if (operations == null)
                continue;

            foreach (var operation in operations.Values)
            {
                // An untagged operation under the prefix adds nothing, so it appears in no sidebar
                // group.
                if (operation.Tags == null)
                    continue;

                foreach (var tagRef in operation.Tags)
                {
                    // Tag references without a name are dropped, so the result never holds null
                    // entries.
                    if (tagRef.Name != null)
                        tags.Add(tagRef.Name);
                }
            }
        }

        // An empty array is returned when nothing matched. AddTagGroups reads that as "leave this
        // group out".
        var array = new JsonArray();
        // OrderBy (stable) over HashSet enumeration for deterministic ordering in the spec.
        foreach (var tag in System.Linq.Enumerable.OrderBy(tags, static t => t))
            array.Add(tag);
        // Each returned array is attached to exactly one group object. A JsonNode can have only
        // one parent, so adding the same array to a second group would throw.
        return array;
    }

    /// <summary>
    /// Builds one {name, tags} object for each non-empty group. For example, 3 service tags, 0 view
    /// tags and 2 system tags give two entries: "Beas Service Layer" and "System".
    /// </summary>
    private static void AddTagGroups(
        OpenApiDocument document,
        JsonArray renrizaTags,
        JsonArray viewsTags,
        JsonArray systemTags)
    {
        // x-tagGroups is a Scalar extension that tells the UI client how to group tags in the
        // sidebar. Order: RENRIZA, then Views, then System.
        var tagGroups = new JsonArray();

        // Groups elsewhere are looked up by this literal name, so renaming the constant changes
        // which group those lookups find.
        if (renrizaTags.Count > 0)
            tagGroups.Add(new JsonObject { ["name"] = TagGroupRenriza, ["tags"] = renrizaTags });

        if (viewsTags.Count > 0)
            tagGroups.Add(new JsonObject { ["name"] = "Views", ["tags"] = viewsTags });

        if (systemTags.Count > 0)
            tagGroups.Add(new JsonObject { ["name"] = "System", ["tags"] = systemTags });

        // When all three arrays are empty, the extension is not written at all, and any
        // x-tagGroups already on the document is left unchanged.
        if (tagGroups.Count > 0)
        {
            // A fresh document can have a null Extensions dictionary, so one is created before
            // writing.
            document.Extensions ??= new Dictionary<string, IOpenApiExtension>();
            // The indexer assignment replaces any earlier x-tagGroups value instead of merging
            // with it.
            document.Extensions["x-tagGroups"] = new JsonNodeExtension(tagGroups);
        }
    }

    /// <summary>
    /// Appends a fixed Markdown section that describes the shared error body, its members and every
    /// error code with its HTTP status.
    /// </summary>
    private static void AddErrorContractNote(OpenApiDocument document)
    {
        // Info can be null on a generated document. It is created here so the description can be
        // set.
        document.Info ??= new OpenApiInfo();
        
        // A null description is treated as empty, so the note then becomes the whole description.
        var currentDescription = document.Info.Description ?? string.Empty;
        // The check is an ordinal, case-sensitive substring test. Any existing text that already
        // contains "## Errors" stops the section from being appended.
        if (!currentDescription.Contains("## Errors"))
        {
            // The raw string starts with an empty line, so the heading begins on a new line after
            // the existing text. The indentation up to the closing quotes is removed from every
            // line.
            document.Info.Description = currentDescription + """

                ## Errors

                Every failed request answers with the same body, whatever endpoint, middleware or
                upstream system failed:

                ```json
                {
                  "error": {
                    "code": "ValidationFailed",
                    "message": "The request contains invalid values: ItemCode.",
                    "details": [
                      { "code": "MaxLengthExceeded", "target": "ItemCode",
                        "message": "ItemCode must be at most 20 characters long.",
                        "params": { "max": 20, "actual": 25 } }
                    ],
                    "traceId": "0HNPAR984PRLM:00000001"
                  }
                }
                ```

                | Member | Meaning |
                |---|---|
                | `code` | Stable identifier to branch on. Never renamed; new codes are added. |
                | `message` | Human-readable text in the language of `Accept-Language` (fallback English). |
                | `target` | The DTO property the error is about, when there is one. |
                | `details` | One entry per failing field, only on `ValidationFailed`; at most 50, with `params.totalDetails` when there were more. |
                | `params` | The values behind the message (`max`, `actual`, `entity`, `key`, ...). Never an echo of submitted data. |
                | `traceId` | Same id as the server log line; quote it when reporting a problem. |
                | `innererror` | Exception type and stack trace, only on 5xx when `DisplayErrorsInMessageBox` is on. |

                Every error response also carries `Content-Language` (the language of `message`) and
                `X-Trace-Id` (the same value as `traceId`).

                | Code | HTTP | When |
                |---|---|---|
                | `ValidationFailed` | 400 | One or more fields are invalid; see `details` (`Required`, `MaxLengthExceeded`, `MinLengthNotMet`, `OutOfRange`, `InvalidValue`, `InvalidFormula`, `ReferenceNotFound`, `AlreadyUsed`). |
                | `InvalidRequest` | 400 | The request itself cannot be processed. |
                | `InvalidQuery` | 400 | `$filter`, `$select`, `$orderby` or `$expand` is not valid. |
                | `AuditReasonRequired` | 400 | Send `X-Audit-Reason` and retry (see below). |
                | `Unauthenticated` | 401 | No usable session: log in again. |
                | `LoginRejected` | 400/401/503 | The login was refused; `params.reason` says why (`SAP_INVALID_CREDENTIALS`, `SAP_USER_LOCKED`, `BEAS_OUTDATED`, ...) and `params.sapErrorCode` / `sapErrorMessage` carry SAP's own answer. |
                | `TenantNotFound` | 401 | The company database no longer exists. |
                | `Forbidden` | 403 | Authenticated, but the user lacks the permission. |
                | `NotFound` | 404 | The record or route does not exist; for a record, `params.entity` names it and `params.key` holds its key. |
                | `Conflict` | 409 | Valid request refused by the record's current state (a business rule). |
                | `AlreadyExists` | 409 | A record with that key or name already exists (`params.entity`, `params.key`). |
                | `InUse` | 409 | The record cannot be deleted while others still use it; `params.usedBy` lists their entities. |
                | `InsufficientStock` | 409 | Not enough stock for the requested quantity. |
                | `ConcurrencyConflict` | 409/412 | Someone else changed the record (412: since the `If-Match` version); reload and retry. |
                | `ConfiguratorRuleError` | 409 | A configurator rule could not be evaluated. |
                | `NotSupported` | 422 | The request is well formed but asks for something this API does not do (e.g. a raw custom filter). |
                | `SapRejected` | 409 | SAP Business One refused the operation; `message` is SAP's text. |
                | `RateLimited` | 429 | Too many attempts; wait `Retry-After` seconds. |
                | `InternalError` | 500 | Unexpected server failure; quote the `traceId`. |
                | `UpstreamUnavailable` | 502 | SAP, the SLD or the legacy API did not answer. |
                | `SchemaMigrationFailed` | 503 | The company database could not be updated. |
                | `UpstreamTimeout` | 504 | An upstream system did not answer in time. |
                """;
        }
    }

    /// <summary>
    /// Runs after the errors note and appends the audit trail section after it. It also works when
    /// called on its own, because it repeats the Info and null checks.
    /// </summary>
    private static void AddAuditReasonNote(OpenApiDocument document)
    {
        // This null guard is repeated so the method does not depend on AddErrorContractNote having
        // created Info.
        document.Info ??= new OpenApiInfo();

        // The description read here already includes the errors section when the methods run in
        // the order set by TransformAsync.
        var currentDescription = document.Info.Description ?? string.Empty;
        // The guard keys on this section's own heading. The errors section already added above
        // also names the header, so the header name alone would stop this note from being
        // added.
        if (!currentDescription.Contains("## Audit trail"))
        {
            // Like the errors text, this literal opens with an empty line, so the two appended
            // sections stay separated by a blank line.
            document.Info.Description = currentDescription + """

                ## Audit trail — `X-Audit-Reason` header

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

                { "Price": 14.20 }
                ```

                **One request is enough.** The reason is recorded together with the change in
                `BEASWEB_AUDIT_LOG.REASON`.

                ### What happens if the header is missing

                If the entity requires a reason and the header is empty, the request is rejected with
                **HTTP 400** and a structured error body so clients can prompt the user (or supply a
                default) and retry:

                ```json
                {
                  "error": {
                    "code": "AuditReasonRequired",
                    "message": "A reason is required to modify 'RawMaterial'.",
                    "params": { "entity": "RawMaterial" },
                    "traceId": "0HNPAR984PRLM:00000001"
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
                - **Charset**: keep the value plain UTF-8 text up to 1000 characters.
                """;
        }
    }
}
