namespace ValdaVex.Controllers.System.CustomFields
{
    /// <summary>
    /// Request body for the projection-values endpoint: list of normalized
    /// keys and the custom-field names the caller wants resolved.
    /// </summary>
    public class CustomFieldValuesRequest
    {
        /// <summary>
        /// Optional custom-field names to resolve.
        /// </summary>
        public List<string>? Fields { get; set; }

        /// <summary>
        /// Normalized record keys to resolve values for.
        /// </summary>
        public List<string> Keys { get; set; } = new List<string>();
    }

    /// <summary>
    /// Request body for main-record custom-field reads: the record's composite
    /// key, one value per <c>PK1..PKn</c> segment.
    /// </summary>
    public class CustomFieldRecordRequest
    {
        /// <summary>Segment values keyed by <c>PKn</c>.</summary>
        public Dictionary<string, string> Key { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>Request body for saving main-record custom-field values.</summary>
    public class CustomFieldRecordSaveRequest : CustomFieldRecordRequest
    {
        /// <summary>Values keyed by custom-field name.</summary>
        public Dictionary<string, object?> Values { get; set; } = new Dictionary<string, object?>();
    }
}
