namespace BeasBusiness.Models.QcOrder.QcOrderActivity;

/// <summary>
/// Data Transfer Object for Qc Order Activity
/// </summary>
public class QcOrderActivityDto
{
    #region Activities

    /// <summary>
    /// Counter of activity table
    /// </summary>
    /// <example>1234</example>
    public int ClgCode { get; set; }

    /// <summary>
    /// Activity Action Name
    /// </summary>
    /// <example>Termin</example>
    public string? Action { get; set; }

    /// <summary>
    /// Activity Type Name
    /// </summary>
    /// <example>Besuch</example>
    public string? TypeName { get; set; }

    /// <summary>
    /// Activity Business Partner Code
    /// </summary>
    /// <example>12345</example>
    public string? CardCode { get; set; }

    /// <summary>
    /// Activity Business Partner Name
    /// </summary>
    public string? CardName { get; set; }

    /// <summary>
    /// Activity Date
    /// </summary>
    public DateTime? ContactDate { get; set; }

    /// <summary>
    /// Activity "from time" (in minutes)
    /// </summary>
    public int? ContactTime { get; set; }

    /// <summary>
    /// Activity closed?
    /// </summary>
    public bool Closed { get; set; }

    /// <summary>
    /// Activity Detail text
    /// </summary>
    public string? Details { get; set; }

    /// <summary>
    /// Activity Note
    /// </summary>
    public string? Notes { get; set; }

    #endregion
}
