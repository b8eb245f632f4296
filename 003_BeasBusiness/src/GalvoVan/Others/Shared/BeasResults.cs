/*
 * One page of results with the overall total, letting callers tell whether more pages remain.
 */
using System.Collections.Generic;

namespace BeasBusiness.Others.Shared
{
    public class BeasResults<T>
    {
        public List<T> Results { get; set; }= new();

        public int TotalCount { get; set; }

        public int Page { get; set; }
        public int PageSize { get; set; }

        public object? HeaderInfo { get; set; }

        public bool LastPage
        {
            get
            {
                // Page 3 of size 10 with 25 total: 30 >= 25, so this is the last page.
                return Page*PageSize>= TotalCount;
            }
        }
    }
}
