namespace BeasBusiness.Models.InventoryTransaction;

public class InventoryTransactionUserFieldDto
{
    /// <summary>The stable key the caller filters by.</summary>
    public string Name { get; set; } = "";
    /// <summary>
    /// Label is only for display; filter by Name.
    /// </summary>
    public string Label { get; set; } = "";

    /// <summary>
    /// "A" alphanumeric, "N" numeric, "D" date, "T" time, "M" memo.
    /// The display name lives in Label, not here.
    /// </summary>
    public string Type { get; set; } = "A";
    /// <summary>
    /// Null means no length limit is given.
    /// </summary>
    public int? MaxLength { get; set; }
    public bool Required { get; set; }
    public string DefaultValue { get; set; }
    public List<InventoryTransactionUserFieldValueDto> ValidValues { get; set; } = new();
}

public class InventoryTransactionUserFieldValueDto
{
    /// <summary>
    /// Value is what gets stored; Description is only shown to the user.
    /// </summary>
    public string Value { get; set; } = "";
    public string Description { get; set; }
}
