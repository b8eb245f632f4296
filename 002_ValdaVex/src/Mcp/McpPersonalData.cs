using System.Text.Json;
using System.Text.Json.Nodes;
using ValdaVex.Infrastructure.Serialization;
using ModelContextProtocol.Protocol;

namespace ValdaVex.Mcp;

/// <summary>
/// Masks personal data in MCP tool results, and removes credential fields from the
/// results of the tools that carry them.
/// </summary>
/// <remarks>
/// <para>
/// The fields are fixed lists, keyed by the tool the rows were read through or, for the
/// <c>beas_odata_query</c> tool, by its <c>entitySet</c> argument.
/// </para>
/// <para>
/// The fields travel on: the result keeps its shape and counts, only <c>***</c> replaces
/// the values.
/// </para>
/// </remarks>
public static class McpPersonalData
{
  /// <summary>
  /// What replaces a personal value. Fixed rather than truncated, so an address cannot be
  /// partially recovered.
  /// </summary>
  public const string RedactedValue = "***";

  private const string ODataQueryTool = "beas_odata_query";

  /// <summary>
  /// Credential fields removed from the results of the tools that carry them.
  /// </summary>
  private static readonly HashSet<string> Credentials = new(StringComparer.OrdinalIgnoreCase)
  {
    "WebPwd",
  };

  /// <summary>Personnel fields that identify a person.</summary>
  private static readonly HashSet<string> PersonnelFields = new(StringComparer.OrdinalIgnoreCase)
  {
    "Name1", "Name2", "Name3", "DisplayName", "BirthDate", "EntryDate", "ExitDate",
    "CardNumber", "WebUser", "Info", "StampDateTime", "PresenceType", "PresenceDescription",
  };

  /// <summary>Shop-floor worker fields on the production time ledgers.</summary>
  private static readonly HashSet<string> ProductionTimeFields = new(StringComparer.OrdinalIgnoreCase)
  {
    "FirstName", "FirstName2", "LastName", "DisplayName",
  };

  /// <summary>
  /// Active work order time rows name the worker through Personnel-prefixed fields.
  /// </summary>
  private static readonly HashSet<string> ActiveTimeFields = new(StringComparer.OrdinalIgnoreCase)
  {
    "PersonnelName1", "PersonnelName2", "PersonnelName3", "PersonnelDisplayName",
  };

  /// <summary>Business partner contact channels: phone numbers, fax, e-mail.</summary>
  private static readonly HashSet<string> BusinessPartnerContactFields = new(StringComparer.OrdinalIgnoreCase)
  {
    "Phone1", "Phone2", "Fax", "EMail", "Pager", "Cellular",
  };

  /// <summary>TimeReceipts: the person who posted each receipt.</summary>
  private static readonly HashSet<string> PostedByFields = new(StringComparer.OrdinalIgnoreCase)
  {
    "PersonnelName",
  };

  /// <summary>Interruptions: onset and end reports by name.</summary>
  private static readonly HashSet<string> InterruptionFields = new(StringComparer.OrdinalIgnoreCase)
  {
    "PersonName", "PersonNameEnd",
  };

  /// <summary>Fields keyed by the tool name the rows were read through.</summary>
  private static readonly Dictionary<string, HashSet<string>> FieldsByTool = new(StringComparer.Ordinal)
  {
    ["personnel_list"] = PersonnelFields,
    ["production_times_list"] = ProductionTimeFields,
    ["active_work_order_times_list"] = ActiveTimeFields,
    ["business_partners_search"] = BusinessPartnerContactFields,
    ["time_receipts_search"] = PostedByFields,
    ["interruptions_search"] = InterruptionFields,
    ["batch_documents_list"] = PostedByFields,
  };

  /// <summary>
  /// The same fields keyed by the entity set the OData query tool's <c>entitySet</c>
  /// argument names. Lets the passthrough tool serve reads of the same rows.
  /// </summary>
  private static readonly Dictionary<string, HashSet<string>> FieldsByEntitySet = new(StringComparer.OrdinalIgnoreCase)
  {
    ["Personnel"] = PersonnelFields,
    ["ProductionTimes"] = ProductionTimeFields,
    ["ActiveWorkOrderTimes"] = ActiveTimeFields,
    ["BusinessPartners"] = BusinessPartnerContactFields,
    ["TimeReceipts"] = PostedByFields,
    ["Interruptions"] = InterruptionFields,
  };

  /// <summary>
  /// Tools whose rows carry credentials. Only these results and those of the OData query
  /// tool are examined for the credential fields.
  /// </summary>
  private static readonly HashSet<string> ToolsCarryingCredentials = new(StringComparer.Ordinal)
  {
    "personnel_list",
  };

  /// <summary>The redaction plan for a tool call. No personal fields are masked when
  /// <paramref name="redactPersonalData"/> is off; credentials are removed regardless.</summary>
  public static McpRedactionPlan PlanFor(
    string toolName, IDictionary<string, JsonElement> arguments, bool redactPersonalData)
  {
    // Redaction switched off still leaves the credential list in force below.
    var personalFields = redactPersonalData
      ? PersonalFieldsFor(toolName, arguments)
      : new HashSet<string>();

    // Credentials are decided by tool name alone, independent of the redaction switch.
    return new McpRedactionPlan(
      PersonalFields: personalFields,
      Credentials: (ToolsCarryingCredentials.Contains(toolName) || toolName == ODataQueryTool)
        ? Credentials
        : new HashSet<string>());
  }

  /// <summary>
  /// Applies a plan to a tool result's structured content, falling back to parsing a
  /// single JSON text block when only that is present. Error results and results with
  /// nothing JSON-shaped are returned unchanged.
  /// </summary>
  public static CallToolResult Apply(CallToolResult result, McpRedactionPlan plan)
  {
    // An empty plan leaves the result untouched, so tools with nothing to mask pay no parsing
    // cost.
    if (plan.IsEmpty || result.IsError == true)
    {
      return result;
    }

    if (result.StructuredContent is { } structured)
    {
      // Parsing the raw text gives a mutable copy; the JsonElement in the original result is
      // read-only.
      var clone = JsonNode.Parse(structured.GetRawText());
      Redact(clone, plan);

      // The text block is rebuilt from the redacted copy so it cannot still carry the unmasked
      // values of the original.
      var text = clone?.ToJsonString(RenrizaJsonOptions.PascalCase) ?? "null";
      return new CallToolResult
      {
        Content = [new TextContentBlock { Text = text }],
        StructuredContent = JsonSerializer.SerializeToElement(clone, RenrizaJsonOptions.PascalCase),
      };
    }

    // Only a lone text block is tried; with several blocks it is unclear which one holds the rows.
    if (result.Content.Count == 1
      && result.Content[0] is TextContentBlock block
      && TryParse(block.Text, out var node))
    {
      Redact(node, plan);
      return new CallToolResult
      {
        Content = [new TextContentBlock { Text = node?.ToJsonString(RenrizaJsonOptions.PascalCase) ?? block.Text }],
      };
    }

    return result;
  }

  /// <summary>
  /// Masks every occurrence of a planned field at any depth: row envelopes,
  /// expanded navigation, $select-shaped subsets. The result keeps its
  /// shape so counts and paging still work. Works in place on <paramref name="node"/>.
  /// Credentials are removed rather than masked.
  /// </summary>
  public static void Redact(JsonNode? node, McpRedactionPlan plan)
  {
    if (node is JsonArray array)
    {
      foreach (var item in array)
      {
        Redact(item, plan);
      }

      return;
    }

    if (node is not JsonObject obj)
    {
      return;
    }

    // The keys are copied first because removing or replacing properties while enumerating the
    // object would invalidate the enumerator.
    foreach (var name in obj.Select(property => property.Key).ToList())
    {
      // Credentials are checked before personal fields, so a name in both lists is removed, not
      // masked.
      if (plan.Credentials.Contains(name))
      {
        obj.Remove(name);
      }
      else if (plan.PersonalFields.Contains(name) && obj[name] is not null)
      {
        // A JSON null stays null, so the caller can still tell an empty field from a masked one.
        obj[name] = RedactedValue;
      }
      else
      {
        // Anything not planned is walked, so planned names nested in expanded navigation or
        // wrapper objects are found at any depth.
        Redact(obj[name], plan);
      }
    }
  }

  private static HashSet<string> PersonalFieldsFor(
    string toolName, IDictionary<string, JsonElement> arguments)
  {
    if (FieldsByTool.TryGetValue(toolName, out var fields))
    {
      return fields;
    }

    // The entity set name comes from the caller's argument and is matched ignoring case; a
    // non-string or unknown set masks nothing.
    if (toolName == ODataQueryTool
      && arguments is not null
      && arguments.TryGetValue("entitySet", out var entitySet)
      && entitySet.ValueKind == JsonValueKind.String
      && FieldsByEntitySet.TryGetValue(entitySet.GetString()!, out var byEntitySet))
    {
      return byEntitySet;
    }

    return [];
  }

  private static bool TryParse(string text, out JsonNode? node)
  {
    try
    {
      node = JsonNode.Parse(text);
      // A bare string or number parses but has no fields to mask, so it counts as not JSON-shaped
      // and the result passes through.
      return node is JsonObject or JsonArray;
    }
    catch (JsonException)
    {
      node = null;
      return false;
    }
  }
}

/// <summary>
/// What to mask, resolved once per call from the tool and its arguments.
/// </summary>
/// <param name="PersonalFields">Personal-data fields to mask.</param>
/// <param name="Credentials">Credential fields to remove.</param>
public sealed record McpRedactionPlan(
  IReadOnlySet<string> PersonalFields,
  IReadOnlySet<string> Credentials)
{
  /// <summary>True when the call needs no examination at all.</summary>
  public bool IsEmpty => PersonalFields.Count == 0 && Credentials.Count == 0;
}
