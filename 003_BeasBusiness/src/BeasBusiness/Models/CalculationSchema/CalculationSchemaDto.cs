/*
 * Public shape of a calculation schema: the editable fields with bool option flags, plus the
 * created and modified stamps and users read from CalculationSchemaDB.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.CalculationSchema;

public class CalculationSchemaDto
{
    /// <summary>
    /// MinLength(1) rejects only an empty Code, not whitespace; CalculationSchemaDomain.Validate
    /// also rejects blank codes and codes over 20 characters.
    /// </summary>
    [MinLength(1)]
    public required string Code { get; set; }
    public string? Description { get; set; }
    public string? Info { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public bool CalculateSubassembly { get; set; }
    public bool SchemaBySubassembly { get; set; }
    public bool LockChange { get; set; }
    public bool DisableSchemaView { get; set; }
    public bool CalculateAutomatic { get; set; }
    public bool NoBestOffers { get; set; }
    public bool UseActualPrice { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
