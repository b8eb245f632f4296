/*
 * Carries a document attachment record to and from callers. Type and Identifier use the same
 * length limits as DocumentDB.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Document;

public class DocumentDto
{
    [Required]
    [StringLength(20)]
    public required string Type { get; set; }

    [Required]
    [StringLength(50)]
    public required string Identifier { get; set; }

    public int Number { get; set; }

    [StringLength(50)]
    public string? Info { get; set; }

    [StringLength(200)]
    public string? CrossReference { get; set; }

    /// <summary>
    /// IsUpload and Available have no column in DocumentDB, so they must be set by the code that
    /// builds this object.
    /// </summary>
    public bool IsUpload { get; set; }

    public bool Available { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
