/*
 * Projects saved grid view rows to DTOs, trimming the text keys and turning a null StateJson into
 * an empty string.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.GridView;

namespace BeasBusiness.Mappings.Entities.GridView
{
    internal static class GridViewMapper
    {
        /// <summary>
        /// CanEdit is always false in this projection, because it reads no caller context.
        /// </summary>
        public static readonly Expression<Func<GridViewDB, GridViewDto>> FromDbToDto = db => new GridViewDto
        {
            Id = db.Id.Trim(),
            TableId = db.TableId.Trim(),
            Name = db.Name.Trim(),
            OwnerCode = db.OwnerCode.Trim(),
            Visibility = db.Visibility.Trim(),
            CanEdit = false,
            StateJson = db.StateJson ?? "",
            ModifiedTimestamp = db.ModifiedTimestamp
        };
    }
}
