/*
 * Business form of a repair type. Its Validate method collects every failed rule into one list and
 * throws a single ValidationException, so a caller sees all problems at once.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.RepairType;

internal class RepairTypeDomain
{
    public required string Code { get; set; }

    public string? Description { get; set; }

    public bool ForSales { get; set; }

    public bool ForPurchase { get; set; }

    public bool ForInternal { get; set; }

    /// <summary>
    /// Example: Code null, Description null and all flags false gives "Code is required.
    /// Description is required. At least one of Sales, Purchase or Internal must be set." The null
    /// guards keep the length checks from throwing. Twenty-five spaces as Code add both the
    /// required and the length message.
    /// </summary>
    public void Validate()
    {
        List<string> errors = new();

        if (string.IsNullOrWhiteSpace(Code))
            errors.Add("Code is required.");
        if (Code != null && Code.Length > 20)
            errors.Add("Code must not exceed 20 characters.");

        if (string.IsNullOrWhiteSpace(Description))
            errors.Add("Description is required.");
        if (Description != null && Description.Length > 200)
            errors.Add("Description must not exceed 200 characters.");

        if (!ForSales && !ForPurchase && !ForInternal)
            errors.Add("At least one of Sales, Purchase or Internal must be set.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
