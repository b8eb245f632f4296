/*
 * Public shape of one per-user state entry; ValueJson is required here, whereas the stored entity
 * allows null.
 */
using System;

namespace BeasBusiness.Models.UserState
{
    public class UserStateDto
    {
        public required string UserCode { get; set; }
        public required string StateKey { get; set; }
        public required string ValueJson { get; set; }
        public int Version { get; set; }
        public DateTime? ModifiedAt { get; set; }
    }
}
