/*
 * Flat, nullable read model for one change log row: what changed, old and new values, when, and by
 * whom.
 */
namespace BeasBusiness.Models.ChangeLog
{
    public class ChangeLogEntryDto
    {
        /// <summary>
        /// Entry number; the only non-nullable field.
        /// </summary>
        public int ChangeNumber { get; set; }
        public string? ChangeType { get; set; }
        public string? FieldName { get; set; }
        public string? OldValue { get; set; }
        public string? NewValue { get; set; }
        public DateTime? ChangedAt { get; set; }
        public string? ChangedBy { get; set; }
        public string? Identifier2 { get; set; }   // carries WorkOrder ID for global screen
    }
}
