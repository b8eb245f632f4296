/*
 * Transfer shape of a wage type. It holds the editable fields of WageTypeDomain plus the creation
 * and change stamps of WageTypeDB.
 */
using BeasBusiness.Models.Validation;

namespace BeasBusiness.Models.WageType
{
    public class WageTypeDto
    {
        /// <summary>
        /// BeasIdentifier is the only annotation in this class. The required and length rules live
        /// in WageTypeDomain.Validate.
        /// </summary>
        [BeasIdentifier]
        public required string? WageType { get; set; }
        public string? Description { get; set; }
        public string? KststId { get; set; }
        public string? CostCarrier { get; set; }
        public int? Color { get; set; }
        public string? BitmapId { get; set; }
        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public string? UDF4 { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
