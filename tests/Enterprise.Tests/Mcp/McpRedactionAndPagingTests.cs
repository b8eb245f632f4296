using System.Text.Json;
using System.Text.Json.Nodes;
using ModelContextProtocol.Protocol;
using ValdaVex.Mcp;

namespace Enterprise.Tests.Mcp;

public class McpRedactionAndPagingTests
{
    private static CallToolResult Rows(string json) => new() { Content = [new TextContentBlock { Text = json }] };

    private static JsonNode Redacted(string tool, bool redact, string json)
    {
        var plan = McpPersonalData.PlanFor(tool, new Dictionary<string, JsonElement>(), redact);
        var result = McpPersonalData.Apply(Rows(json), plan);
        return JsonNode.Parse(((TextContentBlock)result.Content[0]).Text)!;
    }

    [Fact]
    public void Personnel_rows_are_masked_without_the_grant_and_credentials_always_removed()
    {
        const string json = "{\"Items\":[{\"PersonnelId\":\"P1\",\"Name1\":\"Ann\",\"Name2\":null,\"WebPwd\":\"secret\"}],\"TotalCount\":1}";

        var masked = Redacted("personnel_list", redact: true, json)["Items"]![0]!.AsObject();
        Assert.Equal("***", (string?)masked["Name1"]);
        Assert.True(masked.ContainsKey("Name2") && masked["Name2"] is null);
        Assert.False(masked.ContainsKey("WebPwd"));
        Assert.Equal("P1", (string?)masked["PersonnelId"]);

        var granted = Redacted("personnel_list", redact: false, json)["Items"]![0]!.AsObject();
        Assert.Equal("Ann", (string?)granted["Name1"]);
        Assert.False(granted.ContainsKey("WebPwd"));

        // A tool without personal fields or credentials passes its result through unchanged.
        var plain = Rows(json);
        Assert.Same(plain, McpPersonalData.Apply(plain, McpPersonalData.PlanFor("items_search", new Dictionary<string, JsonElement>(), true)));
    }

    [Fact]
    public async Task Pages_clamp_the_limit_and_report_the_next_skip()
    {
        var rows = Enumerable.Range(1, 260).AsQueryable();

        var first = await rows.ToPageAsync(null, 500, CancellationToken.None);
        Assert.Equal(200, first.Items.Count);
        Assert.Equal((260, true, (int?)200), (first.TotalCount, first.HasMore, first.NextSkip));

        var last = await rows.ToPageAsync(first.NextSkip, 500, CancellationToken.None);
        Assert.Equal(60, last.Items.Count);
        Assert.Equal(201, last.Items[0]);
        Assert.False(last.HasMore);
        Assert.Null(last.NextSkip);

        var none = await rows.ToPageAsync(-5, 0, CancellationToken.None);
        Assert.Equal(new[] { 1 }, none.Items);
    }
}
