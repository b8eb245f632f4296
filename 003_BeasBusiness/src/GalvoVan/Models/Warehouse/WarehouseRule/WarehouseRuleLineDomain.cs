using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Models.Warehouse.WarehouseRule
{
    /// <summary>
    /// Business form of a rule line. ApplyRules should run before Validate, because Validate
    /// requires a ToWarehouseCode that ApplyRules may supply.
    /// </summary>
    public class WarehouseRuleLineDomain
    {
        // MobileSetup supplied values — never provide a blank option in the UI
        public static readonly IReadOnlyList<string> DocTypes =
        [
            QcGood,
            QcBad,
            WorkOrderNew,
        ];

        /// <summary>
        /// These values make up the closed set checked by Validate, and any other DocType fails as
        /// missing.
        /// </summary>
        public const string QcGood = "QCGOOD";
        public const string QcBad = "QCBAD";
        public const string WorkOrderNew = "WONEW";

        /// <summary>The one to assign this warehouse rule</summary>
        public string? RuleId { get; set; }
        public string? Description { get; set; }

        /// <summary>For example QC</summary>
        public string? DocType { get; set; }
        public string? CardCode { get; set; }
        public string? ProjectCode { get; set; }
        public string? WarehouseCode { get; set; }
        public string? FromWarehouseCode { get; set; }
        public string? ToWarehouseCode { get; set; }
        public string? ToBinCode { get; set; }

        public bool OnlyPostOut { get; set; }
        public bool OnlyQc { get; set; }

        public string? Bitmap { get; set; }
        public int? ColorId { get; set; }

        /// <summary>
        /// Apply default behaviour.
        /// </summary>
        public void ApplyRules()
        {
            // OnlyPostOut cannot be true if DocType is not QC Bad
            if (DocType is not QcBad)
                OnlyPostOut = false;

            // The target bin is unavailable when only posting out
            if (OnlyPostOut)
                ToBinCode = null;

            // MobileSetup always relies on ToWarehouseCode being populated for the post-out w'house
            if (string.IsNullOrWhiteSpace(ToWarehouseCode) && !string.IsNullOrWhiteSpace(WarehouseCode))
                ToWarehouseCode = WarehouseCode;
        }

        /// <summary>
        /// Length limits mirror the column sizes on WarehouseRuleLineDB.
        /// </summary>
        public void Validate()
        {
            new FieldErrors()
                .Required(nameof(RuleId), RuleId)
                .MaxLength(nameof(RuleId), RuleId, 20)
                .MaxLength(nameof(Description), Description, 255)
                .Required(nameof(DocType), DocTypes.Contains(DocType ?? "") ? DocType : null)
                .MaxLength(nameof(CardCode), CardCode, 20)
                .MaxLength(nameof(ProjectCode), ProjectCode, 20)
                .MaxLength(nameof(WarehouseCode), WarehouseCode, 20)
                .MaxLength(nameof(FromWarehouseCode), FromWarehouseCode, 20)
                .Required(nameof(ToWarehouseCode), ToWarehouseCode)
                .MaxLength(nameof(ToWarehouseCode), ToWarehouseCode, 20)
                .MaxLength(nameof(ToBinCode), ToBinCode, 228)
                .MaxLength(nameof(Bitmap), Bitmap, 50)
                .ThrowIfAny();
        }
    }
}
