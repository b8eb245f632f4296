/*
 * Carries one journal row to callers with the same fields as JournalDB, except the raw Protokoll
 * text. JournalsService.GetByKeyAsync fills the fields through JournalMapper and then sets
 * ProtokollLines from the parsed text. The list starts out empty, so it is not null unless a
 * caller assigns null; no other property has a default.
 */
namespace BeasBusiness.Models.Journal;

public class JournalDto
{
    public int DocEntry { get; set; }

    public int? DocNum { get; set; }

    public string? Type { get; set; }

    public int? DocEntryRef { get; set; }

    public int? PositionId { get; set; }

    public int? PosId { get; set; }

    public int? BookingNumber { get; set; }

    public int? TransactionId { get; set; }

    public DateTime? DocDate { get; set; }

    public string? CurrentUser { get; set; }

    public string? UserField1 { get; set; }

    public string? UserField2 { get; set; }

    public string? UserField3 { get; set; }

    public string? UserField4 { get; set; }

    public string? UserField5 { get; set; }

    public string? UserField6 { get; set; }

    public string? UserField7 { get; set; }

    public string? UserField8 { get; set; }

    public string? UserField9 { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }

    public int? TransactionIdType { get; set; }

    /// <summary>
    /// Parsed protocol lines. Empty list if none exist for the given document.
    /// </summary>
    public List<ProtokollLineDto> ProtokollLines { get; set; } = new();
}
