/*
 * Entity Framework Core mapping of table BEAS_JOURNAL, one row per DocEntry.
 * JournalsService.GetByKeyAsync reads it, maps it to JournalDto and turns the raw Protokoll text
 * into structured lines. Several property names differ from their column names, so raw SQL against
 * the table must use the Column names given here, not the property names.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Journal
{
    [Table("BEAS_JOURNAL")]
    [PrimaryKey(nameof(DocEntry))]
    internal class JournalDB
    {
        /// <summary>
        /// The only non-nullable column; every other property is nullable, so rows with NULL in any
        /// of them still load.
        /// </summary>
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        [Column("DocNum")]
        public int? DocNum { get; set; }

        [Column("TYP")]
        [StringLength(2)]
        public string? Type { get; set; }

        [Column("BELNR_ID")]
        public int? DocEntryRef { get; set; }

        [Column("BELPOS_ID")]
        public int? PositionId { get; set; }

        [Column("POS_ID")]
        public int? PosId { get; set; }

        [Column("BUCHNR_ID")]
        public int? BookingNumber { get; set; }

        [Column("TransId")]
        public int? TransactionId { get; set; }

        [Column("DocDate")]
        public DateTime? DocDate { get; set; }

        [Column("CURRENTUSER")]
        [StringLength(25)]
        public string? CurrentUser { get; set; }

        [Column("USERFIELD1")]
        [StringLength(20)]
        public string? UserField1 { get; set; }

        [Column("USERFIELD2")]
        [StringLength(20)]
        public string? UserField2 { get; set; }

        [Column("USERFIELD3")]
        [StringLength(20)]
        public string? UserField3 { get; set; }

        [Column("USERFIELD4")]
        [StringLength(20)]
        public string? UserField4 { get; set; }

        [Column("USERFIELD5")]
        [StringLength(20)]
        public string? UserField5 { get; set; }

        [Column("USERFIELD6")]
        [StringLength(20)]
        public string? UserField6 { get; set; }

        [Column("USERFIELD7")]
        [StringLength(20)]
        public string? UserField7 { get; set; }

        [Column("USERFIELD8")]
        [StringLength(20)]
        public string? UserField8 { get; set; }

        [Column("USERFIELD9")]
        [StringLength(20)]
        public string? UserField9 { get; set; }

        /// <summary>
        /// Creation and last-change stamps and users are kept in separate columns; both user
        /// columns share the 25-character limit of CurrentUser.
        /// </summary>
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }

        [Column("TRANSID_TYP")]
        public int? TransactionIdType { get; set; }

        /// <summary>
        /// Raw text with no declared length limit. JournalsService splits it on newlines and tabs
        /// into ProtokollLineDto entries, and JournalDto has no property that carries it as a
        /// string.
        /// </summary>
        [Column("PROTOKOLL")]
        public string? Protokoll { get; set; }
    }
}
