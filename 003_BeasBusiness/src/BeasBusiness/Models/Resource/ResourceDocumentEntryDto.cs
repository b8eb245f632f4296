/*
 * Holds one document entry of a resource: info text, version, cross-reference, and who entered it
 * and when.
 */
using System;

namespace BeasBusiness.Models.Resource;

public class ResourceDocumentEntryDto
{
    public string? Info { get; set; }
    public string? Version { get; set; }
    public string? CrossRef { get; set; }
    public string? EntryBy { get; set; }
    public DateTime? EntryOn { get; set; }
}
