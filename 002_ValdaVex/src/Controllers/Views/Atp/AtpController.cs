using BeasBusiness.Others.LegacyApi;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.Atp;

[ApiController]
[Route("api/views/atp")]
[Tags("Views")]
public class AtpController : ControllerBase
{
    private readonly ILegacyApiClient legacyApiClient;

    public AtpController(ILegacyApiClient legacyApiClient)
    {
        this.legacyApiClient = legacyApiClient;
    }

    /// <summary>
    /// Calculate Available to Promise (ATP) for a given item code and version.
    /// </summary>
    [HttpGet("{itemCode}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> GetAtpAnalysis(
        [FromRoute] string itemCode,
        [FromQuery] string version = "",
        [FromQuery] decimal quantity = 1,
        [FromQuery] string warehouse = "",
        [FromQuery] string variant = "")
    {
        if (string.IsNullOrWhiteSpace(itemCode))
            return BadRequest(new { message = "Item code is required" });

        // Each string argument is URL-escaped and quoted inside the OData function call; quantity
        // is inserted unquoted as a number, formatted with the invariant culture.
        var renrizaPath = $"/odata4/MRP/CalculateATP(\"{Uri.EscapeDataString(itemCode)}\",\"{Uri.EscapeDataString(version)}\",{quantity.ToString(global::System.Globalization.CultureInfo.InvariantCulture)},\"{Uri.EscapeDataString(warehouse)}\",\"{Uri.EscapeDataString(variant)}\")";
        var response = await legacyApiClient.GetAsync(renrizaPath);
        if (!response.IsSuccessStatusCode)
        {
            var error = await response.Content.ReadAsStringAsync();
            // Passes the legacy service's status code and body through, so its errors reach the
            // client unchanged.
            return StatusCode((int)response.StatusCode, new { message = $"RENRIZA Error: {error}" });
        }

        var json = await response.Content.ReadAsStringAsync();
        // The JSON is relayed as raw text without deserialising, so its shape is whatever the
        // legacy service returns.
        return Content(json, "application/json");
    }
}
