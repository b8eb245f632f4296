/*
 * Carries a post-calculation header between layers, where the DataAnnotations limits mirror the
 * length limits that PostCalculationDomain.Validate checks again on the domain side.
 * LastCalculated and RunCount are filled from the run records and are not stored on the header.
 * The audit timestamp and user fields come with the object and have no attributes here.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.PostCalculation
{
    public class PostCalculationDto
    {
        public int          Id                  { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only text. The 100 limit here counts the
        /// untrimmed value, while Validate trims first, so a 101-character text ending in a space
        /// fails here but passes the domain check.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string?      Description         { get; set; }

        [StringLength(20)]
        public string?      CalculationType     { get; set; }

        [StringLength(100)]
        public string?      Info                { get; set; }

        /// <summary>
        /// DocEntryFrom and DocEntryTo form a range. Validate reports DocEntryFrom only when both
        /// are set and From is greater than To.
        /// </summary>
        public int?         DocEntryFrom         { get; set; }
        public int?         DocEntryTo           { get; set; }

        [StringLength(1024)]
        public string?      Project             { get; set; }

        [StringLength(50)]
        public string?      ItemCodeFrom        { get; set; }

        [StringLength(50)]
        public string?      ItemCodeTo          { get; set; }

        [StringLength(1024)]
        public string?      ItemGroup           { get; set; }

        [StringLength(200)]
        public string?      ItemProperty        { get; set; }

        [StringLength(1024)]
        public string?      MaterialGroup       { get; set; }

        [StringLength(1024)]
        public string?      WorkOrderType       { get; set; }

        /// <summary>
        /// Must be empty or one of the codes A, N, J or B. The code B also requires CompletionDate.
        /// </summary>
        [StringLength(1)]
        public string?      CompletionFlag      { get; set; }

        public DateTime?    CompletionDate      { get; set; }
        public DateTime?    CloseDateFrom       { get; set; }
        public DateTime?    CloseDateTo         { get; set; }
        /// <summary>
        /// An integer code rather than a date, where 0 means no entry. The allowed codes are listed
        /// in PostCalculationDomain.
        /// </summary>
        public int?         CloseDateArea       { get; set; }
        public DateTime?    ChangeDateFrom      { get; set; }
        public DateTime?    ChangeDateTo        { get; set; }
        public bool         CheckOrder          { get; set; }

        [StringLength(255)]
        public string?      FilterString        { get; set; }

        [StringLength(20)]
        public string?      SchemaId            { get; set; }

        public DateTime?    ValuationFrom       { get; set; }
        public DateTime?    ValuationTo         { get; set; }

        /// <summary>
        /// Two characters are enough for a fixed valuation code, and the same cap applies when the
        /// value names a price list.
        /// </summary>
        [StringLength(2)]
        public string?      Valuation           { get; set; }

        [StringLength(1)]
        public string?      CalculationMode     { get; set; }

        [StringLength(1)]
        public string?      OneLevelCalc        { get; set; }

        [StringLength(20)]
        public string?      CostRate            { get; set; }

        public bool         MaterialPlan        { get; set; }

        /// <summary>Date of the latest run, from BEAS_POSTCALC_LINE (not a column on this row).</summary>
        public DateTime?    LastCalculated      { get; set; }
        /// <summary>Number of runs recorded for this header.</summary>
        public int          RunCount            { get; set; }

        public DateTime?    CreatedTimestamp    { get; set; }
        public string?      CreatedUser         { get; set; }
        public DateTime?    ModifiedTimestamp   { get; set; }
        public string?      ModifiedUser        { get; set; }
    }
}
