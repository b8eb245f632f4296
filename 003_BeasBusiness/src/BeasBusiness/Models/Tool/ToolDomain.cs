using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Tool.ToolComponent;
using BeasBusiness.Models.Tool.ToolCostChange;

namespace BeasBusiness.Models.Tool;

// Save-time validation and normalization for BEAS_WKZ tools, including the
// components BOM and the cost-change log.
internal class ToolDomain
{
  /// <summary>Tool type id (WKZTYP_ID): W=tool.</summary>
  public const string TypeTool = "W";

  /// <summary>Tool type id (WKZTYP_ID): H=utility.</summary>
  public const string TypeUtility = "H";

  /// <summary>
  /// Initialized with null! so the compiler accepts it; Validate still reports a null or blank code
  /// as missing.
  /// </summary>
  public string Code { get; set; } = null!;
  public string? Description { get; set; }
  public string? ToolTypeId { get; set; }
  public int? Quantity { get; set; }
  public int? CostPer { get; set; }
  public int? TimeCostTimePer { get; set; }
  public int? CapacityPlanning { get; set; }
  public int? DeterminedTime { get; set; }
  public bool Chooseable { get; set; }
  public bool Blocked { get; set; }
  public DateTime? BlockedUntil { get; set; }
  public string? BlockedReason { get; set; }
  public List<ToolComponentDto>? Components { get; set; }
  public List<ToolCostChangeDto>? CostChanges { get; set; }

  /// <summary>
  /// Each entry maps a field name to its value and maximum length; Validate checks every entry, for
  /// example ("Remarks", ("abc", 2)) fails.
  /// </summary>
  public Dictionary<string, (string, int)>
    Texts { get; set; } = []; // Field name to tuple of (value, length).

  /// <summary>IsUtility: true for utilities (H), false for tools.</summary>
  public bool IsUtility => ToolTypeId == TypeUtility;

  /// <summary>
  ///   The capacity-planning, determined-time and blocked columns are not available for utilities
  ///   or tools with a quantity above 1.
  /// </summary>
  public bool HidesCapacityFields => IsUtility || Quantity > 1;

  /// <summary>
  ///   Save-time validation: code, description, type, quantity, cost settings, components and cost changes.
  /// </summary>
  public void Validate()
  {
    List<string> errors = [];
    // Length and '/' are checked on the trimmed code, so surrounding spaces neither count toward
    // the 20 characters nor make the code empty-safe.
    var code = Code?.Trim();
    if (string.IsNullOrEmpty(code))
    {
      errors.Add("Code is required.");
    }
    else if (code.Length > 20)
    {
      errors.Add("Code must be at most 20 characters.");
    }
    else if (code.Contains('/'))
    {
      errors.Add(
        "Code cannot contain '/'.");
    }

    if (Description is not null && Description.Length > 255)
    {
      errors.Add("Description must be at most 255 characters.");
    }

    // A null value is skipped, so only present text is length-checked.
    foreach (var (field, (value, max)) in Texts)
    {
      if (value is not null && value.Length > max)
      {
        errors.Add($"{field} must be at most {max} characters.");
      }
    }

    if (BlockedReason is not null && BlockedReason.Length > 255)
    {
      errors.Add("Block reason must be at most 255 characters.");
    }

    // A null type also fails this check, because null is neither "W" nor "H".
    if (ToolTypeId is not TypeTool and not TypeUtility)
    {
      errors.Add(
        $"Type must be '{TypeTool}' (tool) or '{TypeUtility}' (utility).");
    }

    // A null quantity passes; only a given value below 1 is rejected.
    if (Quantity is not null && Quantity < 1)
    {
      errors.Add("Quantity must be at least 1.");
    }

    // Cost entry: 0 = quantity, 1 = time.
    if (CostPer is not null and not (0 or 1))
    {
      errors.Add("Cost entry must be 0 (quantity) or 1 (time).");
    }

    // Costs per: 1 = minute, 60 = hour.
    if (TimeCostTimePer is not (null or 1 or 60))
    {
      errors.Add("Costs per must be 1 (minute) or 60 (hour).");
    }

    // Each component adds errors independently, so one position can report several problems.
    if (Components is not null)
    {
      HashSet<int> positions = [];
      foreach (var component in Components)
      {
        var componentCode = component.ComponentCode?.Trim() ?? "";
        if (component.PositionId < 1)
        {
          errors.Add(
            $"Bill of materials position {component.PositionId}: position must be at least 1.");
        }

        if (componentCode.Length == 0)
        {
          errors.Add(
            $"Bill of materials position {component.PositionId}: component is required.");
        }
        else if (componentCode.Length > 20)
        {
          errors.Add(
            $"Bill of materials position {component.PositionId}: component must be at most 20 characters.");
        }
        else if (
          string.Equals(
            componentCode,
            code,
            StringComparison.OrdinalIgnoreCase
          )
        )
        {
          errors.Add(
            $"Bill of materials position {component.PositionId}: a tool cannot contain itself.");
        }

        if (component.Info is not null && component.Info.Length > 255)
        {
          errors.Add(
            $"Bill of materials position {component.PositionId}: info must be at most 255 characters.");
        }

        // The position is recorded even when it is below 1, so a repeated invalid position is also
        // reported as duplicated.
        if (!positions.Add(component.PositionId))
        {
          errors.Add(
            $"Bill of materials position {component.PositionId} is duplicated.");
        }
      }
    }

    if (CostChanges is not null)
    {
      // Messages are compared ignoring case, in line with the duplicate rule for cost-change keys.
      HashSet<string> messages =
        new(
          StringComparer
            .OrdinalIgnoreCase
        );
      foreach (var change in CostChanges)
      {
        var message = change.Message?.Trim() ?? "";
        if (message.Length == 0)
        {
          errors.Add("Change cost: message is required.");
        }
        else if (message.Length > 60)
        {
          errors.Add(
            $"Change cost '{
              message
            }': message must be at most 60 characters.");
        }
        else if (!messages.Add(message))
        {
          errors.Add($"Change cost '{message}' is duplicated.");
        }

        if (change.Originator is not null && change.Originator.Length > 50)
        {
          errors.Add(
            $"Change cost '{
              message
            }': originator must be at most 50 characters.");
        }
      }
    }

    // All errors are gathered first, then thrown as one ValidationException joined by spaces, so
    // the caller sees every problem at once.
    if (errors.Count > 0)
    {
      throw new ValidationException(string.Join(" ", errors));
    }
  }

  // Clears columns that do not apply and their dependent values. Never throws.
  public void Normalize()
  {
    // Utilities (and tools with quantity > 1) have neither capacity planning
    // nor blocking: those columns are reset to 0 and the block is cleared.
    if (HidesCapacityFields)
    {
      // This step must run before the Chooseable and block checks below, because it sets
      // DeterminedTime to 0 and Blocked to false, and those checks read them.
      CapacityPlanning = 0;
      DeterminedTime = 0;
      Blocked = false;
    }

    // A null DeterminedTime does not count as 0, so Chooseable stays set unless the tool is a
    // utility.
    if (DeterminedTime == 0 || IsUtility)
    {
      Chooseable = false;
    }

    // Clearing the block clears its fields.
    if (!Blocked)
    {
      // This also clears the fields of tools unblocked in the first step, so a utility never keeps
      // a block date or reason.
      BlockedUntil = null;
      BlockedReason = null;
    }
  }
}
