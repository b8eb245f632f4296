using System;
using System.Linq.Expressions;
using BeasBusiness.Models.WorkOrder.ProjectStatus;

namespace BeasBusiness.Mappings.Entities.WorkOrder;

/// <summary>
/// Статический Mapper.
/// </summary>
internal static class ProjectStatusMapper
{
    /// <summary>
    /// Expression для проекции (можно использовать в Select).
    /// </summary>
    public static readonly Expression<Func<ProjectStatusDB, ProjectStatusDto>> FromDbToDto = db => new ProjectStatusDto
    {
        StatusId = db.StatusId.Trim(),
        Description = db.Description,
        PercentId = db.PercentId,
        SortId = db.SortId
    };
}
