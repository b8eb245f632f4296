/*
 * Minimal item-create body. MinLength(1) rejects empty strings, though a single space still
 * passes.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Item;

public class ItemQuickCreateRequest
{
    [MinLength(1), StringLength(50)]
    public required string ItemCode { get; set; }

    [MinLength(1), StringLength(200)]
    public required string ItemName { get; set; }
}
