/*
 * Holds one column a changed-only copy overwrote, with its old and new value.
 */
namespace BeasBusiness.Others.WorkOrders.Explosion;

internal sealed record ColumnChange(
    string Column,
    object? Before,
    object? After);
