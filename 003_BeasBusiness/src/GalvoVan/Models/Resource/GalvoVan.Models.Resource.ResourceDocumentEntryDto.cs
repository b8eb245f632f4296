/*
 * Plain data holder for one resource document entry; every field, including Available, is
 * nullable.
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

    public bool? Available { get; set; }
}
