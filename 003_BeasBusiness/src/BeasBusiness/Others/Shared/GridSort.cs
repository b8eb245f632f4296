/*
 * One sort key for a grid query: field selector and direction.
 */
namespace BeasBusiness.Others.Shared
{
    public class GridSort
    {
        public required string Selector { get; set; }

        public bool Desc { get; set; }
    }
}
