namespace BeasBusiness.Models.OverheadCost;

public class OverheadCostCopyDto
{
    public required string Designation { get; set; }
}

public class OverheadCostReorderDto
{
    public required string SchemaId { get; set; }

    /// <summary>BUCHNR_ID values in the exact new SORTIERUNG order.</summary>
    public required List<int> OrderedIds { get; set; }
}
