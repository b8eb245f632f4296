/*
 * Validates complaint type lines with the same collect-then-throw pattern as the other complaint
 * lines, but this type has no SharePercent. The code must be present and at most 20 characters,
 * InfoText at most 100, and the user fields are not checked.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Complaint.ComplaintTypeLine;

internal class ComplaintTypeLineDomain
{
    public int ComplaintId { get; set; }
    public int PositionId { get; set; }
    public string? ComplaintTypeCode { get; set; }
    public string? InfoText { get; set; }
    public string? Udf1 { get; set; }
    public string? Udf2 { get; set; }
    public string? Udf3 { get; set; }
    public string? Udf4 { get; set; }

    public void Validate()
    {
        var msg = new List<string>();

        if (ComplaintId <= 0) msg.Add("ComplaintId is required.");

        // A blank code fails here, while a long code fails the length rule below.
        if (string.IsNullOrWhiteSpace(ComplaintTypeCode)) msg.Add("ComplaintType is required.");
        if (ComplaintTypeCode != null && ComplaintTypeCode.Length > 20)
            msg.Add("ComplaintType must not exceed 20 characters.");

        if (InfoText != null && InfoText.Length > 100)
            msg.Add("InfoText must not exceed 100 characters.");

        if (msg.Count > 0) throw new ValidationException(string.Join(" ", msg));
    }
}
