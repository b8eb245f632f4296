/*
 * Fixed-shape carrier for one projected row: up to four key parts, K1 to K4, and sixteen values,
 * V1 to V16. All slots are object, so columns of any type can share one EF Core projection.
 */
namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

using System;
using global::System.Globalization;
using global::System.Linq;

internal sealed class CustomFieldValueRow
{
    public object K1 { get; set; }

    public object K2 { get; set; }

    public object K3 { get; set; }

    public object K4 { get; set; }

    public object V1 { get; set; }

    public object V2 { get; set; }

    public object V3 { get; set; }

    public object V4 { get; set; }

    public object V5 { get; set; }

    public object V6 { get; set; }

    public object V7 { get; set; }

    public object V8 { get; set; }

    public object V9 { get; set; }

    public object V10 { get; set; }

    public object V11 { get; set; }

    public object V12 { get; set; }

    public object V13 { get; set; }

    public object V14 { get; set; }

    public object V15 { get; set; }

    public object V16 { get; set; }

    /// <summary>
    /// Maps a zero-based batch index to its V slot, so index 0 is V1, and any index outside 0 to 15
    /// throws.
    /// </summary>
    public object ValueAt(int index) => index switch
    {
        0 => V1,
        1 => V2,
        2 => V3,
        3 => V4,
        4 => V5,
        5 => V6,
        6 => V7,
        7 => V8,
        8 => V9,
        9 => V10,
        10 => V11,
        11 => V12,
        12 => V13,
        13 => V14,
        14 => V15,
        15 => V16,
        _ => throw new ArgumentOutOfRangeException(nameof(index)),
    };

    /// <summary>
    /// Joins the first partCount key parts with '|', turning null into empty text and trimming each
    /// part; e.g. K1 = 42 and K2 = " A " with partCount 2 give "42|A".
    /// </summary>
    public string RowKey(int partCount) =>
        string.Join(
            '|',
            new object[] { K1, K2, K3, K4 }
                .Take(partCount)
                .Select(p => (Convert.ToString(p, CultureInfo.InvariantCulture) ?? string.Empty).Trim()));
}
