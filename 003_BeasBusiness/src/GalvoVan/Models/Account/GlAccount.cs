/*
 * Reads general-ledger accounts from the OACT table and defines GlAccountDto as the outward shape
 * of the same fields. In the entity every field is nullable, while the DTO requires AcctCode and
 * uses plain bools. A null Postable or IsWipAccount therefore has no direct DTO value.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Account
{
    #region DB Models

    /// <summary>
    /// Keyless means EF Core never tracks these rows and cannot insert or update them through this
    /// type, so it is query-only.
    /// </summary>
    [Keyless]
    [Table("OACT")]
    [NoPermissionResource("Read-only GL account name lookup")]
    internal class GlAccountDB
    {
        [Column("AcctCode"), StringLength(15)]
        public string? AcctCode { get; set; }

        [Column("AcctName"), StringLength(200)]
        public string? AcctName { get; set; }

        [Column("FormatCode"), StringLength(50)]
        public string? FormatCode { get; set; }

        public bool? Postable { get; set; }

        public bool? IsWipAccount { get; set; }
    }

    #endregion

    #region DTOs

    public class GlAccountDto
    {
        /// <summary>
        /// required makes every object initializer set AcctCode; the other text fields may stay
        /// null.
        /// </summary>
        public required string AcctCode { get; set; }
        public string? FormatCode { get; set; }
        public string? AcctName { get; set; }
        public bool Postable { get; set; }
        public bool IsWipAccount { get; set; }
    }

    #endregion
}
