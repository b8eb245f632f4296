/*
 * Business form of a calculation schema with bool option flags. Validate checks text lengths
 * against the limits declared on CalculationSchemaDB.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.CalculationSchema;

internal class CalculationSchemaDomain
{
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

    /// <summary>
    /// Collects every failure before throwing, so one ValidationException lists all messages joined
    /// by spaces. For example, a blank Code and a 300-character Description report both messages.
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(this.Code))
            errors.Add("Code is required.");
        else if (this.Code.Trim().Length > 20)
            errors.Add("Code must not exceed 20 characters.");

        // With ?., a null field compares as false, so unset fields pass.
        if (this.Description?.Length > 255) errors.Add("Description must not exceed 255 characters.");
        if (this.UDF1?.Length > 50 || this.UDF2?.Length > 50 || this.UDF3?.Length > 50 || this.UDF4?.Length > 50)
            errors.Add("User fields must not exceed 50 characters.");

        if (errors.Count > 0) throw new ValidationException(string.Join(" ", errors));
    }
}
