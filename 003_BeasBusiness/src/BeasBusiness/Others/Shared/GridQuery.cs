using System;
using System.Collections.Generic;
using System.Text.Json;

namespace BeasBusiness.Others.Shared
{
    /// <summary>
    /// The body of a grid read request. Filter and Info are kept untyped as
    /// JsonElement values.
    /// </summary>
    public class GridQuery
    {
        public int Page { get; set; } = 1;
        public int MaxToShow { get; set; } = 50;
        public List<GridSort> Sort { get; set; }

        public JsonElement? Filter { get; set; }
        public JsonElement? Info { get; set; }

        /// <summary>
        /// Replaces invalid paging values with the defaults and rejects a
        /// page and page size whose product overflows an int.
        /// </summary>
        public void Normalize()
        {
            // Zero or negative paging from the client falls back to the first page and the 50-row
            // default.
            if (Page < 1) Page = 1;
            if (MaxToShow < 1) MaxToShow = 50;

            EnsurePageFits(Page, MaxToShow);
        }

        // Page * MaxToShow must stay within int range.
        internal static void EnsurePageFits(int page, int pageSize)
        {
            // The product is taken in long so it cannot wrap; for example page 50,000,000 at 50
            // rows is 2,500,000,000, over int.MaxValue.
            if ((long)page * pageSize > int.MaxValue)
                throw new ArgumentException(
                    $"Page {page} with {pageSize} rows per page is out of range.");
        }
    }

    /// <summary>
    /// Selector is required, so a sort entry without it fails deserialization.
    /// </summary>
    public class GridSort
    {
        public required string Selector { get; set; }
        public bool Desc { get; set; }
    }
}
