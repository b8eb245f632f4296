/*
 * Public shape of a wage type, combining the editable fields with the creation and change stamps;
 * WageType is required here, though nullable on the entity.
 */
using System;

namespace BeasBusiness.Models.WageType
{
    public class WageTypeDto
    {
        public required string WageType { get; set; }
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
