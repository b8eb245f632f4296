/*
 * Projects item version database records into DTOs as an expression tree, which a LINQ query
 * provider can translate into its query instead of running the mapping in memory.
 */
using BeasBusiness.Models.Item.ItemVersion;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.ItemVersion
{
  internal static class ItemVersionMapper
  {
    /// <summary>
    /// Copies nine properties by name, with no computed values.
    /// </summary>
    public static readonly Expression<Func<ItemVersionDB, ItemVersionDto>> FromDbToDto = db => new ItemVersionDto
    {
      ItemCode = db.ItemCode,
      Version = db.Version,
      Description = db.Description,
      DrawingNumber = db.DrawingNumber,
      StlItemCode = db.StlItemCode,
      RoutingId = db.RoutingId,
      Status = db.Status,
      Release = db.Release,
      Block = db.Block,
    };
  }
}
