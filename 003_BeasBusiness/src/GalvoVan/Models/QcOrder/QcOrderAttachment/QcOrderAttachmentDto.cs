namespace BeasBusiness.Models.QcOrder.QcOrderAttachment;

/// <summary>
/// Data Transfer Object for Qc Order Attachment
/// </summary>
public class QcOrderAttachmentDto
{
    #region Primary Key Properties

    /// <summary>
    /// Charge Identity
    /// </summary>
    /// <example>HX0015354</example>
    public string ChargeId { get; set; } = string.Empty;

    /// <summary>
    /// Document Number
    /// </summary>
    /// <example>6000000006</example>
    public int DocumentNumber { get; set; }

    /// <summary>
    /// Qc Order Node (KND) Identity
    /// </summary>
    /// <example>H</example>
    public string NodeId { get; set; } = string.Empty;

    /// <summary>
    /// Position Identity
    /// </summary>
    /// <example>10</example>
    public int PositionId { get; set; } = 0;

    /// <summary>
    /// Line Identity
    /// </summary>
    /// <example>0</example>
    public int LineId { get; set; } = 0;

    #endregion

    #region Attachment Properties

    /// <summary>
    /// Attachment Type
    /// </summary>
    /// <example>IMAGE</example>
    public string? Type { get; set; }

    /// <summary>
    /// Copy File
    /// </summary>
    /// <example>1</example>
    public int? CopyFile { get; set; }

    /// <summary>
    /// Attachment Created Timestamp (ERFTSTAMP)
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// Attachment Created User (ERFUSER)
    /// </summary>
    /// <example>bilbo.baggins</example>
    public string? CreatedUser { get; set; }

    #endregion

    #region Standard Properties

    /// <summary>
    /// Attachment Category
    /// </summary>
    /// <example>IMAGE</example>
    public string? Category { get; set; }

    /// <summary>
    /// Attachment Description
    /// </summary>
    /// <example>Prüfskizze Drucksitz</example>
    public string? Description { get; set; }

    /// <summary>
    /// File including paths
    /// </summary>
    /// <example>\\server\share\path\file.pdf</example>
    public string? FileName { get; set; }

    /// <summary>
    /// Qc Plan Version
    /// </summary>
    /// <example>1</example>
    public string? QcPlanVersion { get; set; }

    /// <summary>
    /// Indicator whether the attachment is a user document
    /// </summary>
    /// <example>Y</example>
    public string? UserDocument { get; set; }

    /// <summary>
    /// Attachment Modified Timestamp (ANDTSTAMP)
    /// </summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>
    /// Attachment Modified User (ANDUSER)
    /// </summary>
    /// <example>bagend_01</example>
    public string? ModifiedUser { get; set; }

    #endregion
}
