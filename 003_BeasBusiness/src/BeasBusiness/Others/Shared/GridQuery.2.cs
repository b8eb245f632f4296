using System.Collections.Generic;
using System.Text.Json;

namespace BeasBusiness.Others.Shared
{
    /// <summary>
    /// The canonical DevExtreme grid query as it arrives on the wire:
    /// <code>{ "sort": [{"selector":"DocNum","desc":true}], "filter": [...], "info": {...} }</code>
    /// Shared by the grid-backed endpoints so the paging and sort semantics
    /// are identical across grids.
    /// </summary>
    public class GridQuery
    {
        /// <summary>
        /// Page is 1-based.
        /// </summary>
        public int Page { get; set; } = 1;

        public int MaxToShow { get; set; } = 50;

        public List<GridSort> Sort { get; set; }

        public JsonElement? Filter { get; set; }

        public JsonElement? Info { get; set; }

        /// <summary>
        /// Normalize client-controlled paging values from the untrusted request body:
        /// a non-positive Page or MaxToShow falls back to its default. Call once at the
        /// top of each grid endpoint.
        /// </summary>
        public void Normalize()
        {
            // Only the lower bounds are enforced; a large MaxToShow passes through unchanged.
            if (Page < 1) Page = 1;
            if (MaxToShow < 1) MaxToShow = 50;
        }
    }
}
