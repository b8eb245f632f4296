/*
 * Public shape of a saved grid state; unlike the stored entity, it requires a Code and a non-null
 * StateJson.
 */
using System;

namespace BeasBusiness.Models.UserGridState
{
    public class UserGridStateDto
    {
        public required string Code { get; set; }
        public required string UserCode { get; set; }
        public required string ViewId { get; set; }
        public required string StateJson { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
    }
}
