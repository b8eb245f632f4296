namespace BeasBusiness.Models.Item.ItemRouting;

/// <summary>
/// The 0/1 integer flags of the routing tables (AKTIV, the tool's determined-time flag).
/// </summary>
public enum YesNoTrue
{
    No = 0,
    Yes = 1
}
