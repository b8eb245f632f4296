/*
 * Defines an internal type carrying a single settable integer total.
 */
namespace BeasBusiness.Services.Implementations.Views.InventoryMovements
{
    internal class CountResult
    {
        public int TotalCount { get; set; }
    }
}
