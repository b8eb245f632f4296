/*
 * Carries one page of query results with paging metadata; LastPage reports whether this page
 * reaches the total count.
 */
using System.Collections.Generic;

namespace BeasBusiness.Others.Shared
{
    public class BeasResults<T>
    {
        public List<T> Results { get; set; } = new List<T>();

        public int TotalCount { get; set; }

        public int Page { get; set; }

        public int PageSize { get; set; }

        public object HeaderInfo { get; set; }

        public bool LastPage
        {
            // Page counts from 1: Page 3 with PageSize 50 and TotalCount 120 gives 150 >= 120, so
            // true.
            get { return (Page * PageSize) >= TotalCount; }
        }
    }

}
