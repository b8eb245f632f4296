using BeasBusiness.Services.Implementations.Entities.Reservations;

namespace Enterprise.Tests.Services;

/// <summary>
/// The quoting of values that the stock-position SQL of ReservationsService puts into its text.
/// </summary>
public class ReservationsTests
{
    [Fact]
    public void Esc_DoublesQuotes_AndAnEmptyInListMatchesNothing()
    {
        Assert.Equal("O''Brien", ReservationsService.Esc("O'Brien"));
        Assert.Equal("'A1', 'B''2'", ReservationsService.Esc(new List<string> { "A1", "B'2" }));
        Assert.Equal("NULL", ReservationsService.Esc(new List<string>()));
    }
}
