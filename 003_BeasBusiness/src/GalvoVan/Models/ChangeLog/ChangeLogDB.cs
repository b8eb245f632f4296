using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.ChangeLog
{
    /// <summary>
    /// No access modifier, so this entity is internal to its assembly.
    /// </summary>
    [Table("BEAS_AENDERUNG")]
    [NotAuditable("Audit log target — auditing the audit log is recursive")]
    [NoPermissionResource("Audit infrastructure — change log")]
    class ChangeLogDB
    {
        //Number => NR
        [Key, Column("NR")]
        public int Number { get; set; }

        /// <summary>
        /// Type =&gt; TYP. Same 10-character limit as TYP2.
        /// </summary>
        [Column("TYP"), StringLength(10)]
        public string Type { get; set; }

        //Type2 => TYP2
        [Column("TYP2"), StringLength(10)]
        public string Type2 { get; set; }

        //Identifier1 => KENNUNG1
        [Column("KENNUNG1"), StringLength(50)]
        public string Identifier1 { get; set; }

        //Identifier2 => KENNUNG2
        [Column("KENNUNG2"), StringLength(50)]
        public string Identifier2 { get; set; }

        //Identifier3 => KENNUNG3
        [Column("KENNUNG3"), StringLength(60)]
        public string Identifier3 { get; set; }

        //ChangeType => AENDERUNGSTYP
        [Column("AENDERUNGSTYP"), StringLength(20)]
        public string ChangeType { get; set; }


        //FieldName => FELD
        [Column("FELD"), StringLength(50)]
        public string FieldName { get; set; }

        //OldValue => ALTINHALT
        [Column("ALTINHALT"), StringLength(255)]
        public string OldValue { get; set; }

        //NewValue => NEUINHALT
        [Column("NEUINHALT"), StringLength(255)]
        public string NewValue { get; set; }

        //ChangedTimestamp => ERFTSTAMP
        [Column("ERFTSTAMP")]
        public DateTime? ChangedTimestamp { get; set; }

        //ChangedUser => ERFUSER
        [Column("ERFUSER"), StringLength(25)]
        public string ChangedUser { get; set; }

        //Reason => GRUND
        [Column("GRUND"), StringLength(100)]
        public string Reason { get; set; }

        /// <summary>
        /// KeyField1 =&gt; KEYFIELD1, the only column here that keeps its English name.
        /// </summary>
        [Column("KEYFIELD1"), StringLength(50)]
        public string KeyField1 { get; set; }


        //BEAS version in the form YEAR.WEEK.REVISION.YYYY-MM-DD_Optional text
        [Column("BEASVERSION"), StringLength(30)]
        public string BeasVersion { get; set; }

        //BEAS StationName
        [Column("STATIONNAME"), StringLength(40)]
        public string StationName { get; set; }

        //Application that triggered the change record
        [Column("AppOrigin"), StringLength(20)]
        public string AppOrigin { get; set; }


        //Application second level of that triggered the change record
        [Column("AppOrigin2"), StringLength(100)]
        public string AppOrigin2 { get; set; }

        //WebUser that triggered the change record
        [Column("PERS_ID"), StringLength(20)]
        public string PersonId { get; set; }
    }
}
