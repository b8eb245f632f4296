/*
 * Editable warehouse rule header. Validate collects all field errors through FieldErrors and
 * throws them together.
 */
using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Models.Warehouse.WarehouseRule
{
    public class WarehouseRuleDomain
    {
        public const string ItemType = "I";
        public const string GroupType = "G";

        public const int GroupCodeMaxLength = 20;
        public const int ItemCodeMaxLength = 50;
        public const int DescriptionMaxLength = 255;

        public required string Code { get; set; }
        public required string Type { get; set; }
        public string? Description { get; set; }

        /// <summary>
        /// Any Type other than "I" counts as a group rule here, including an invalid one.
        /// </summary>
        public bool IsItemRule => Type == ItemType;

        public void Validate()
        {
            // The Code limit depends on Type: 50 for "I", otherwise 20. A Type outside "I" and "G"
            // is passed as null, so Required reports it, and Code is then held to 20.
            new FieldErrors()
                .Required(nameof(Code), Code)
                .MaxLength(nameof(Code), Code, IsItemRule ? ItemCodeMaxLength : GroupCodeMaxLength)
                .MaxLength(nameof(Description), Description, DescriptionMaxLength)
                .Required(nameof(Type), Type is ItemType or GroupType ? Type : null)
                .ThrowIfAny();
        }
    }
}
