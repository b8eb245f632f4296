/*
 * Read view of one change log row: a subset of ChangeLogDB's columns under shorter names, such as
 * ChangedAt and ChangedBy.
 */
namespace BeasBusiness.Models.ChangeLog;

public class ChangeLogEntryDto
{
    public int ChangeNumber { get; set; }
    public string? ChangeType { get; set; }
    public string? FieldName { get; set; }
    public string? OldValue { get; set; }
    public string? NewValue { get; set; }
    public DateTime? ChangedAt { get; set; }
    public string? ChangedBy { get; set; }
}
