/*
 * Converts item version records from the database shape into DTOs and then into the domain model.
 * The two expression fields cover database to DTO, for versions and for statuses. FromDtoToDomain
 * turns a version DTO into the domain model.
 */
using BeasBusiness.Models.Item.ItemVersion;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.ItemVersion
{
    internal static class ItemVersionMapper
    {
        /// <summary>
        /// Stored as an expression tree rather than a delegate, so it can be passed to
        /// IQueryable.Select; use Compile() to apply it to objects already in memory.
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
            Block = db.Block
        };

        public static readonly Expression<Func<ItemVersionStatusDB, ItemVersionStatusDto>> StatusFromDbToDto = db => new ItemVersionStatusDto
        {
            Status = db.Status,
            Description = db.Description
        };

        public static ItemVersionDomain FromDtoToDomain(ItemVersionDto dto)
        {
            return new ItemVersionDomain
            {
                ItemCode       = dto.ItemCode,
                Version        = dto.Version,
                Description    = dto.Description,
                DrawingNumber  = dto.DrawingNumber,
                StlItemCode    = dto.StlItemCode,
                RoutingId      = dto.RoutingId,
                Status         = dto.Status,
                Release        = dto.Release == 1,
                Block          = dto.Block == 1
            };
        }
    }
}
