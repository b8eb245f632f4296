namespace BeasBusiness.Others.Exceptions;

/// <summary>
/// Entity names for <see cref="EntityReference"/> and the "in use by" lists, written as the other
/// services write them ("WORK_ORDER" is shown as "Work order").
/// </summary>
public static class RecordType
{
    public const string ITEM = "ITEM";
    public const string ITEM_ROUTING = "ITEM_ROUTING";
    public const string ITEM_VERSION = "ITEM_VERSION";
    public const string OPERATION = "OPERATION";
    public const string OPERATION_TYPE = "OPERATION_TYPE";
    public const string PRECALCULATION = "PRECALCULATION";
    public const string RAW_MATERIAL = "RAW_MATERIAL";
    public const string WORK_ORDER_OPERATION = "WORK_ORDER_OPERATION";
}
