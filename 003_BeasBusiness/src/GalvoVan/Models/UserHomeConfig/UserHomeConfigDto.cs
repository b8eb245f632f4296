/*
 * Public shape of a user's home layout; ConfigJson is required here, though the stored entity
 * allows null.
 */
using System;

namespace BeasBusiness.Models.UserHomeConfig
{
    public class UserHomeConfigDto
    {
        public required string UserCode { get; set; }
        public required string ConfigJson { get; set; }
        public int Version { get; set; }
        public DateTime? ModifiedAt { get; set; }
    }
}
