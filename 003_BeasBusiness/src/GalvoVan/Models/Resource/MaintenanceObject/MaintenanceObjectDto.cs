/*
 * Public subset of a maintenance object: key, identity, status and source fields, item code and
 * name, and audit stamps. The customer, location, block, counter, UDF and serial data,
 * BaseLineNum2 and the document type have no property here.
 */
using System;

namespace BeasBusiness.Models.Resource.MaintenanceObject
{
    public class MaintenanceObjectDto
    {
        public required int MaintenanceNumber { get; set; }
        public string? MaintenanceId { get; set; }
        public string? Description { get; set; }
        public string? Remarks { get; set; }
        public string? Type { get; set; }
        public string? Status { get; set; }
        public string? BaseObjectType { get; set; }
        public string? BaseObjectId { get; set; }
        public int? BaseDocEntry { get; set; }
        public int? BaseLineNum { get; set; }

        public string? ItemCode { get; set; }
        public string? ItemName { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
