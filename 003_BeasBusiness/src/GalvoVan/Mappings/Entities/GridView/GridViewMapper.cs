/*
 * Projects a saved grid view row into its DTO as an expression tree, trimming its key text columns
 * and turning a null StateJson into an empty string.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.GridView;

namespace BeasBusiness.Mappings.Entities.GridView
{
    internal static class GridViewMapper
    {
        /// <summary>
        /// CanEdit is fixed to false by this projection whatever the row holds.
        /// </summary>
        public static readonly Expression<Func<GridViewDB, GridViewDto>> FromDbToDto =
            db => new GridViewDto
            {
                Id = db.Id.Trim(),
                TableId = db.TableId.Trim(),
                Name = db.Name.Trim(),
                OwnerCode = db.OwnerCode.Trim(),
                Visibility = db.Visibility.Trim(),
                CanEdit = false,
                StateJson = db.StateJson ?? string.Empty,
                ModifiedTimestamp = db.ModifiedTimestamp
            };
    }
}
