using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Project;

/// <summary>
/// Read-only flat projection of BEAS_PRJ_LINE (WBS tasks/subtasks), with the parent project
/// code included.
/// </summary>
public class ProjectTaskDto
{
    /// <summary>PRIMARY KEY NONCLUSTERED ([PRJUID]), enforced IDENTITY(1,1).</summary>
    public required int Prjuid { get; set; }

    /// <summary>
    /// The same 20-character limit as OPRJ.PrjCode, so a code taken from here fits a
    /// ProjectDto.Code.
    /// </summary>
    [StringLength(20)]
    public string? PrjCode { get; set; }

    /// <summary>
    /// Task carries BEAS_PRJ_LINE.POS_ID.
    /// </summary>
    public string? Task { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// LinkWorkorder is null when the line is not tied to a work order.
    /// </summary>
    public int? LinkWorkorder { get; set; }

    public int? SortId { get; set; }
}
