/*
 * Maps rows of table OCRD to an Entity Framework Core entity keyed by a CardCode of at most 15
 * characters, with an optional name of up to 100 characters and a one-character type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item
{
    [Table("OCRD")]
    [PrimaryKey(nameof(CardCode))]
    internal class BusinessPartnerDB
    {
        [Key]
        [Column("CardCode")]
        [StringLength(15)]
        public required string CardCode { get; set; }

        [Column("CardName")]
        [StringLength(100)]
        public string? CardName { get; set; }

        [Column("CardType")]
        [StringLength(1)]
        public string? CardType { get; set; }
    }
}
