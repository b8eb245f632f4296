using System.Text.Json;
using BeasBusiness.Others.Shared;

namespace Enterprise.Tests.Library;

public class JsonConverterTests
{
    private static readonly JsonSerializerOptions Options = new() { Converters = { new FlexibleDateTimeConverter() } };

    [Fact]
    public void FlexibleDate_reads_a_range_by_its_from_bound_and_unparseable_text_as_null()
    {
        Assert.Equal(new DateTime(2026, 3, 1), JsonSerializer.Deserialize<DateTime?>("{\"from\":\"2026-03-01\",\"to\":\"2026-04-01\"}", Options));
        Assert.Equal(new DateTime(2026, 4, 1), JsonSerializer.Deserialize<DateTime?>("{\"from\":\"x\",\"to\":\"2026-04-01\"}", Options));
        Assert.Null(JsonSerializer.Deserialize<DateTime?>("\"not a date\"", Options));
        Assert.Null(JsonSerializer.Deserialize<DateTime?>("[1,2]", Options));
    }
}
