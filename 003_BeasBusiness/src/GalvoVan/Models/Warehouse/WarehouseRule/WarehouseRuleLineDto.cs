/*
 * Transfer shape of one warehouse rule line. It holds the Code, Type and LineId key, SortId, the
 * fields of WarehouseRuleLineDomain, BinCodeScript and the audit stamps.
 */
namespace BeasBusiness.Models.Warehouse.WarehouseRule
{
    public class WarehouseRuleLineDto
    {
        public required string Code { get; set; }
        public required string Type { get; set; }
        /// <summary>
        /// LineId is non-nullable, so it reads 0 when left unset.
        /// </summary>
        public int LineId { get; set; }
        public int? SortId { get; set; }
        public string? RuleId { get; set; }
        public string? Description { get; set; }
        public string? DocType { get; set; }
        public string? CardCode { get; set; }
        public string? ProjectCode { get; set; }
        public string? WarehouseCode { get; set; }
        public string? FromWarehouseCode { get; set; }
        public string? ToWarehouseCode { get; set; }
        public string? ToBinCode { get; set; }

        /// <summary>
        /// These flags are non-nullable bools, while the matching columns in WarehouseRuleLineDB
        /// are nullable ints.
        /// </summary>
        public bool OnlyPostOut { get; set; }
        public bool OnlyQc { get; set; }

        public string? Bitmap { get; set; }
        public int? ColorId { get; set; }

        /// <summary>DEPRECATED: see WarehouseRuleLineDB.BinCodeScript. Legacy fallback only.</summary>
        public string? BinCodeScript { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
