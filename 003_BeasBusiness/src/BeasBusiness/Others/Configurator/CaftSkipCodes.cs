/*
 * Fixed upper-case reason strings for skipped configurator steps. Because they are internal
 * consts, their text is compiled only into code that can see this assembly's internals.
 */
namespace BeasBusiness.Others.Configurator
{
    /// <summary>
    /// Reason codes for configurator steps that were skipped.
    /// </summary>
    internal static class CaftSkipCodes
    {
        internal const string LookupTable = "LOOKUP_TABLE";
        /// <summary>
        /// Most values are the member name in upper snake case, but not this one: JbScriptSource
        /// gives JBSCRIPT_SOURCE, not JB_SCRIPT_SOURCE. The text therefore can't be derived from
        /// the name mechanically.
        /// </summary>
        internal const string JbScriptSource = "JBSCRIPT_SOURCE";
        internal const string ScriptSource = "SCRIPT_SOURCE";
        internal const string SalesOrderHeader = "SALES_ORDER_HEADER";
        internal const string SalesOrderLine = "SALES_ORDER_LINE";
        internal const string OriginTooDeep = "ORIGIN_TOO_DEEP";
        internal const string FormulaNotDefined = "FORMULA_NOT_DEFINED";
        internal const string NoExpression = "NO_EXPRESSION";
        internal const string VariableNotDefined = "VARIABLE_NOT_DEFINED";
        internal const string VariableTooDeep = "VARIABLE_TOO_DEEP";
        internal const string OriginNotDefined = "ORIGIN_NOT_DEFINED";
        internal const string OriginScriptUnsupported = "ORIGIN_SCRIPT_UNSUPPORTED";
        internal const string OriginNotItemMaster = "ORIGIN_NOT_ITEM_MASTER";
        internal const string BomLineClosed = "BOM_LINE_CLOSED";
        /// <summary>
        /// Same exception: SubAssemblyClosed gives SUBASSEMBLY_CLOSED, with no underscore inside
        /// the first word.
        /// </summary>
        internal const string SubAssemblyClosed = "SUBASSEMBLY_CLOSED";
        internal const string DescriptionPlaceholder = "DESCRIPTION_PLACEHOLDER";
        internal const string OperationClosed = "OPERATION_CLOSED";
        internal const string ItemNotInMaster = "ITEM_NOT_IN_MASTER";
        /// <summary>
        /// FAILED is the one code that names no specific cause.
        /// </summary>
        internal const string Failed = "FAILED";
    }
}
